/// <summary>
/// The mini-game bonus multiplier from the server's meta.
/// </summary>
public static class MiniGamesMultiplier
{
	public static PMSharedInt currentMultiplier = new PMSharedInt(1);
}
