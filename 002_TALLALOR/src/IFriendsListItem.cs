/// <summary>
/// One row of a friends list; its picture arrives after the row.
/// </summary>
public interface IFriendsListItem
{
	UnityEngine.Texture FriendImage { get; set; }
}
