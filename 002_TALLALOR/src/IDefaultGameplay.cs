using System.Collections.Generic;

/// <summary>
/// What the reels, the spin button and the game networks ask of a game's gameplay.
/// </summary>
public interface IDefaultGameplay
{
	bool HasProcessedSpin();
	bool WinCounterCompleted();
	bool IgnoreNetworkReels();
	void TryProcessSpin();
	void SpinStarted();
	void SpinEnded();
	bool FeatureRunning();
	List<Reelset> GetReelsets();
}
