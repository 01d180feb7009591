/// <summary>
/// A new high score, from the game's "highscore" event; no spin starts while it is up.
/// </summary>
[PMModalComponent(true)]
[PMPrefab("prefabs/NewHighscore/NewHighscore")]
public class PMNewHighscore : PMPopup
{
	public static bool HandleEvent(PMNetworkCore.EventData evt)
	{
		return HandleEventWith<PMNewHighscore>(evt, "highscore");
	}
}
