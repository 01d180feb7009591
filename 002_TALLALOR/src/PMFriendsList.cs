/*
 * Keeps the rows it creates in a list that serves the IFriendsList calls: AddItem instantiates,
 * fills and lays out a row, GetFriend finds a row by player id, and ClearList destroys them all.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The lobby's friends list: a row per player from the row prefab, under the grid child.
/// </summary>
[PMPrefab("prefabs/Friends/FriendsList")]
public class PMFriendsList : PMComponent, IFriendsList
{
	public PMFriendsListItem itemPrefab;
	public UIGrid grid;

	List<PMFriendsListItem> items = new List<PMFriendsListItem>();

	public int OnlineCount
	{
		// Destroyed rows compare equal to null, so they are not counted.
		get { return items.FindAll(item => item != null && item.online).Count; }
	}

	public IFriendsListItem GetFriend(string id)
	{
		// The first row with that id, or null when none matches.
		return items.Find(item => item != null && item.playerID == id);
	}

	public void AddItem(string playerName, string id, string tab, bool active)
	{
		Transform parent = grid ? grid.transform : transform;
		var row = InstantiatePrefab(itemPrefab.gameObject, parent).GetComponent<PMFriendsListItem>();
		row.Fill(playerName, id, tab, active);
		items.Add(row);

		if (grid)
			grid.Reposition();
	}

	public void ClearList()
	{
		foreach (var item in items)
			if (item != null)
				SafeDestroy(item.gameObject);

		items.Clear();
	}
}
