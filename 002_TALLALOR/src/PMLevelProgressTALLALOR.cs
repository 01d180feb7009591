/// <summary>
/// The level-up pop-up of this client, opened by the server's "level_up" message.
/// </summary>
[PMPrefab("prefabs/LevelProgress/LevelProgress")]
public class PMLevelProgressTALLALOR : PMLevelProgress
{
	public static bool HandleMessage(PMNetworkCore.MessageData msg)
	{
		return HandleMessageWith<PMLevelProgressTALLALOR>(msg, "level_up");
	}
}
