using System.Collections.Generic;

/// <summary>
/// The jackpots from the server's meta: "platinum", each game's by short name, and "pacman".
/// </summary>
public static class JackpotCredits
{
	public static Dictionary<string, PMNetworkCore.JackpotData> jackpots = new Dictionary<string, PMNetworkCore.JackpotData>();
}
