/// <summary>
/// A list of players that the friend calls fill (friends, search results); implemented by Components.
/// </summary>
public interface IFriendsList
{
	IFriendsListItem GetFriend(string id);
	void AddItem(string name, string id, string tab, bool active);
	void ClearList();
}
