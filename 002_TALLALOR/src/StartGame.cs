using UnityEngine;

/// <summary>
/// A lobby tile: a click opens its game through the game's loader scene, unless the player's
/// level still locks it (the server's games list) or its bundle is missing.
/// </summary>
public class StartGame : MonoBehaviour
{
	public int GameID;
	public string GameShortName;
	[HideInInspector]
	public bool locked;

	public static PMNetworkCore.httpGameList levelUnlocks;

	static PMNetworkCore.GameListData Unlock(string shortName)
	{
		if (levelUnlocks == null || shortName == null || !levelUnlocks.ContainsKey(shortName))
			return null;
		return levelUnlocks[shortName];
	}

	public static bool IsLocked(string shortName)
	{
		var data = Unlock(shortName);
		return data != null && !data.unlocked;
	}

	public static bool IsLocked(int gameID)
	{
		return IsLocked(PMGameInfo.GameInfo.GetGameShortName(gameID));
	}

	/// <summary>
	/// The level that unlocks the game, such as "Gold 5"; null when it is not locked by level.
	/// </summary>
	public static string LevelName(string shortName)
	{
		var data = Unlock(shortName);
		return data == null ? null : data.min_level_name;
	}

	public static string LevelName(int gameID)
	{
		return LevelName(PMGameInfo.GameInfo.GetGameShortName(gameID));
	}

	void OnClick()
	{
		string shortName = GameID > 0 ? PMGameInfo.GameInfo.GetGameShortName(GameID) : GameShortName;

		if (locked || shortName == null || IsLocked(shortName))
			return;

		PMSharedData.TargetGameID = PMGameInfo.GameInfo.Data[shortName].GameIndex;
		PMSharedData.TargetGameShortName = shortName;
		PMCore.LoadScene(PMGameInfo.GameInfo.Data[shortName].GameName);
	}
}
