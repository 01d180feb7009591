using UnityEngine;

/// <summary>
/// A game's gamble button: with a win to gamble, it opens the gamble screen (the game's own, or
/// the shared "screens/Gamble") and keeps the spin button locked while the gamble is open.
/// </summary>
public class PMPlayGamble<Screens> : PMComponent where Screens : PMBaseScreens
{
	/// <summary>
	/// When set, only a game's own gamble screen may open.
	/// </summary>
	public bool requireGambleScreen;

	protected void CreateGambleInstance()
	{
		var screens = GetInstance<Screens>(false, true);

		if (screens != null && screens.gambleScreen != null)
			GetInstance<PMGamble>(screens.gambleScreen);
		else
			GetInstance<PMGamble>(true, true);
	}

	protected bool CheckGambling()
	{
		return InstanceExists<PMGamble>();
	}

	/// <summary>
	/// Gambling is refused with no win, while a big win or award is showing, or after the gamble
	/// has finished.
	/// </summary>
	void OnClick()
	{
		if (PMSharedData.playerWin.Value == 0
			|| InstanceExists<PMBigWin>()
			|| InstanceExists<PMAward>()
			|| PMGamble.gambleFinished)
		{
			return;
		}

		var screens = GetInstance<Screens>(false, true);
		if (requireGambleScreen && (screens == null || screens.gambleScreen == null))
			return;

		GetInstance<BaseSpinReelset>().DisableAutoPlay();

		ReleaseInstance<PMFeatureWins>();

		PMSharedData.canGamble.Value = false;
		PMMusicSource.instance.Pause();
		PMGamble.winsInARow = 0;
		CreateGambleInstance();
		PMGamble.gambling = true;

		GetInstance<PMPlayerWin>().CompleteCount();
		GetInstance<BaseSpinReelset>().RegisterStateUpdater(CheckGambling, true);
	}
}
