/*
 * Starts the gamble game from a click, once there is a win to gamble and no big win, award or
 * finished gamble in the way.
 */
using UnityEngine;

public class WWPlayGamble : PMPlayGamble<WWScreens>
{
	private void OnClick()
	{
		if (PMSharedData.playerWin.Value == 0
			|| InstanceExists<WWBigWin>()
			|| InstanceExists<PMAward>()
			|| PMGamble.gambleFinished)
		{
			return;
		}
		
		// Autoplay is turned off and the feature wins are released even when the gamble screen
		// check below fails and no gamble starts.
		GetInstance<BaseSpinReelset>().DisableAutoPlay();
		
		ReleaseInstance<PMFeatureWins>();

		if (GetInstance<WWScreens>().gambleScreen != null || !requireGambleScreen)
		{
			PMSharedData.canGamble.Value = false;
			PMMusicSource.instance.Pause();
			PMGamble.winsInARow = 0;
			// The gamble instance is created before gambling is set. CheckGambling is then
			// registered on the spin reelset.
			CreateGambleInstance();
			PMGamble.gambling = true;

			GetInstance<PMPlayerWin>().CompleteCount();
			GetInstance<BaseSpinReelset>().RegisterStateUpdater(CheckGambling, true);
		}
	}
}
