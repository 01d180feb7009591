/*
 * Adapts base gameplay for this slot. Entering and starting the feature reactivate the spin
 * reelset with labels hidden, and StartFeature also spins it. Each spin start resets the glow,
 * wild and gamble flags. Highscore, coin and coin-fountain triggers are turned off.
 */
using System.Collections;
using UnityEngine;
using TALLALOR;

public class WWGameplay : BaseGameplay<WWScreens, WWNetwork> {
	
	/// <summary>
	/// Reset on every SpinStarted; WWWildExp sets it after its first sound, so the wild sound plays
	/// once per spin.
	/// </summary>
	public bool wildFlag = false;
	float countTime = 0f;

	[HideInInspector]
	public bool gambling = false;

	protected override void BeforeInitFeature () {
		BlockModal = false;
		GetInstance<BaseSpinReelset>().Activate();
		SetLabelContent(false);
	}
	
	protected override void StartFeature () {
		SetLabelContent(false);
		BlockModal = false;
		GetInstance<BaseSpinReelset>().Activate();
		GetInstance<BaseSpinReelset>().Spin();
	}

	public override void SpinStarted () {
		base.SpinStarted();
		GetInstance<WWShowGlow>().canGlow = true;
		wildFlag = false;
		gambling = false;
	}

	/// <summary>
	/// Raises autoplayPaddingFeature to 3.5, and WWDelayAutoPlay sets it back to 0.5 after 3.5 s;
	/// each call starts its own timer.
	/// </summary>
	public void DelayAutoplay () {
		autoplayPaddingFeature = 3.5f;
		StartCoroutine(WWDelayAutoPlay());
	}

	IEnumerator WWDelayAutoPlay () {
		yield return new WaitForSeconds(3.5f);
		autoplayPaddingFeature = 0.5f;
	}

	protected override bool CanTriggerHighscore () {
		return false;
	}
	
	protected override bool CanTriggerCoins () {
		return false;
	}

	protected override bool CanTriggerCoinFountain () {
		return false;
	}
}
