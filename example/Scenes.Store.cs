using UnityEngine;

namespace Example
{
	public static partial class Scenes
	{
		/// <summary>
		/// The lobby's store and social parts: the shop button, the friends list with its online
		/// count, and the sidebar that the sidebar bundles go into.
		/// </summary>
		static partial void LobbyStore(Transform ui)
		{
			Node("Shop", ui, typeof(UIImageButton), typeof(ShopButton));

			var friends = PMComponent.InstantiatePrefab(Resources.Load<GameObject>("prefabs/Friends/FriendsList"), ui);
			friends.name = "FriendsList";
			var online = Label("OnlineFriends", ui);
			online.gameObject.AddComponent<ShowOnlineFriends>().label = online;

			var sidebar = Node("Sidebar", ui, typeof(UIGrid));
			sidebar.tag = "BUNDLE_CONTAINER";
		}
	}
}
