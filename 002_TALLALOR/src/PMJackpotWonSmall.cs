/// <summary>
/// A small jackpot won, announced by the server's "jackpot_small" message.
/// </summary>
[PMModalComponent(true)]
[PMPrefab("prefabs/JackpotWon/JackpotWonSmall")]
public class PMJackpotWonSmall : PMPopup
{
	public static bool HandleMessage(PMNetworkCore.MessageData msg)
	{
		return HandleMessageWith<PMJackpotWonSmall>(msg, "jackpot_small");
	}
}
