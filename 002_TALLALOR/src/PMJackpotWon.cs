/// <summary>
/// A game jackpot won, from the game's "jackpot" event; a game that claims its own jackpots sets
/// ignoreGameJackpots. The next spin releases it.
/// </summary>
[PMPrefab("prefabs/JackpotWon/JackpotWon")]
public class PMJackpotWon : PMPopup
{
	public static bool ignoreGameJackpots = false;

	public static bool HandleEvent(PMNetworkCore.EventData evt)
	{
		if (ignoreGameJackpots)
			return false;
		return HandleEventWith<PMJackpotWon>(evt, "jackpot");
	}
}
