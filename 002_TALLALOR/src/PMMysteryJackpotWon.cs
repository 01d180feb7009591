/// <summary>
/// The mystery jackpot won, announced by the server's "mystery_jackpot" message.
/// </summary>
[PMModalComponent(true)]
[PMPrefab("prefabs/MysteryJackpotWon/MysteryJackpotWon")]
public class PMMysteryJackpotWon : PMPopup
{
	public static bool HandleMessage(PMNetworkCore.MessageData msg)
	{
		return HandleMessageWith<PMMysteryJackpotWon>(msg, "mystery_jackpot");
	}
}
