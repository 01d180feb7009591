using UnityEngine;

namespace Example
{
	/// <summary>
	/// The player services' part of the scenes: the lobby's platinum room and its reminder; in a game
	/// the string table (level comments, tier names and auto-awards), the awards counter, the maxi
	/// jackpot counters and the mystery jackpot info.
	/// </summary>
	public static partial class Scenes
	{
		static partial void LobbyServices(Transform ui)
		{
			var room = Node("PlatinumRoom", ui);
			room.SetActive(false);
			var button = Node("PlatinumRoomButton", ui, typeof(UIImageButton), typeof(SetState));
			button.GetComponent<SetState>().targets.Add(new SetState.StatePair { target = room, newState = true });

			var reminder = Node("PlatinumRoomReminder", ui);
			reminder.SetActive(false);
			var popIn = Node("PopIn", reminder.transform);
			popIn.SetActive(false);
			Label("Label", popIn.transform).text = "Visit the Platinum Room!";
			var popOut = Node("PopOut", reminder.transform);
			popOut.SetActive(false);
			var component = reminder.AddComponent<PlatinumRoomReminder>();
			component.platinumRoomButton = button;
			component.platinumRoom = room;
			component.inSrc = popIn;
			component.outSrc = popOut;
			reminder.SetActive(true);
		}

		static partial void GameServices(Transform ui, string shortName)
		{
			// The lobby's string table, which the game's level comments and auto-awards read too.
			Node("Strings", ui, typeof(PMStringsLoader)).GetComponent<PMStringsLoader>().stringData = Resources.Load<TextAsset>("strings/Strings");
			ui.Find("Network").GetComponent<PMNetworkGame>().hasAwards = true;

			var awards = Node("Awards", ui, typeof(UIImageButton), typeof(PlayerAwards));
			Label("Value", awards.transform);

			var maxicash = Node("Maxicash", ui);
			for (int i = 1; i <= 4; i++)
				Node("MaxiLabel" + i, maxicash.transform, typeof(UILabel), typeof(PMCounter));
			maxicash.AddComponent<PMMaxicashDisplay>();

			PMComponent.InstantiatePrefab(Resources.Load<GameObject>("prefabs/MysteryJackpotWon/MysteryJackpotInfo"), ui).name = "MysteryJackpotInfo";
		}
	}
}
