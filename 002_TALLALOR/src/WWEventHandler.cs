/*
 * Handles this slot's free-game symbol substitutions and its end-of-spin effects. When reel 0
 * starts spinning during free games, hasSubs is set and the reel IDs are cleared. OnOutcomeSet
 * then writes each substitution from WWNetwork.featureSubs into the target reels and raises
 * convertSymbols. SpinCompleted sees that flag and defers to ConvertSymbols, which animates the
 * substitutions in PlaceSubs, clears the flag and calls SpinCompleted again, so the base
 * completion and the big-win check run after the substitutions are shown. The two flags carry
 * state from OnSpinStart through OnOutcomeSet to SpinCompleted.
 */
using System.Collections;
using UnityEngine;
using TALLALOR;

public class WWEventHandler : BaseEventHandler<WWGameplay, WWScreens, WWNetwork> {

	public AudioClip convertSound;
	/// <summary>
	/// Clearing this before re-entering SpinCompleted is what stops that call from deferring again.
	/// </summary>
	bool convertSymbols = false;
	/// <summary>
	/// Fixed at reel 0's spin start for the whole spin, so the other reels' OnSpinStart calls leave
	/// it unchanged.
	/// </summary>
	bool hasSubs = false;

	protected override void CheckAwards(Reelset reelset) {

		// The delegate runs only when something has subscribed, and it runs before the base award
		// check.
		if (PMAward.verifyAwards != null) {
			PMAward.verifyAwards();
		}

		base.CheckAwards(reelset);
	}

	public override void OnSpinEnd (Reelset reelset) {
		base.OnSpinEnd(reelset);
		if (ScatterCount(reelset) >= minScatters) {
			StartCoroutine(GetInstance<WWShowGlow>().Glow());
		}
	}

	bool CanTriggerWinEffect (Reelset reelset) {
		int scatters = ScatterCount(reelset);
		// For example, with a bet of 2 and a bigWinLimit of 10, a win of 20 or more qualifies. It
		// qualifies only while no awards are queued and the scatter count stays below minScatters,
		// the threshold that triggers the glow instead.
		if (currentWin >= reelset.currentBet * bigWinLimit && PMAward.QueuedAwards == 0 && scatters < minScatters) {
			return true;
		} 
		return false;
	}

	public override void OnSpinStart (Reelset reelset, int reelID) {
		base.OnSpinStart(reelset, reelID);
		// In free games the first reel's spin flags substitutions and clears the reel IDs so the
		// outcome is rebuilt from the server; in normal play it clears the flag.
		if (reelID == 0) {
			hasSubs = PMSharedData.freeGames > 0;
		}
		if (hasSubs && reelID == 0) {
			reelset.currentReelIDs = null;
		}
	}

	public override void OnOutcomeSet (Reelset reelset) {
		convertSymbols = false;

		if (hasSubs) {
			// The offline path pairs this Get with the Set after the base call, and the online
			// path merges the reel IDs both before and after it.
			if (!((WWNetwork)PMNetwork.Instance).online) {
				reelset.GetComponent<ReelsetContent>().Get();
			} else {
				reelset.MergeWithReelIDs(reelset.currentReelIDs);
			}
			// A null list skips conversion. An empty list still sets convertSymbols, so PlaceSubs
			// ends at once and the spin completes after the 0.2 s delay.
			if (((WWNetwork)PMNetwork.Instance).featureSubs != null) {
				foreach (WWNetwork.SubTriple sub in ((WWNetwork)PMNetwork.Instance).featureSubs) {
					int symbID = reelset.symbols.GetSymbolID(sub.symbol);
					// A symbol that the reelset's table doesn't know gives a negative ID and is
					// skipped.
					if (symbID >= 0) {
						reelset.SetTargetReelItem(sub.reel, sub.pos, symbID, true);
					}
				}
				convertSymbols = true;
			}
		}

		base.OnOutcomeSet(reelset);

		if (convertSymbols) {
			if (((WWNetwork)PMNetwork.Instance).online) {
				reelset.MergeWithReelIDs(reelset.currentReelIDs);
			} else {
				reelset.GetComponent<ReelsetContent>().Set();
			}
		}
	}

	/// <summary>
	/// Plays the convert sound once, then sets and overlays each substitution whose symbol is known
	/// and differs from the current target. After 0.5 s, the overlays are applied to the reelset.
	/// The sound plays whenever the list is non-empty, even if every entry is skipped.
	/// </summary>
	IEnumerator PlaceSubs (Reelset reelset) {

		WWNetwork network = ((WWNetwork)PMNetwork.Instance);

		var subs = network.featureSubs;

		if (subs == null || subs.Count <= 0) {
			yield break;
		}

		PMMusicSource.instance.PlayOneShot(convertSound, 1f);

		foreach (WWNetwork.SubTriple sub in subs) {
			int symbID = reelset.symbols.GetSymbolID(sub.symbol);
			if (symbID < 0 || reelset.GetTargetSymbolID(sub.reel, sub.pos) == symbID) {
				continue;
			}
			reelset.SetTargetReelItem(sub.reel, sub.pos, symbID, true);
			reelset.AddOverlay(sub.reel, sub.pos, 0, false, false, 0f, false, 0f, 0f, true, false, false, true);
		}
		yield return new WaitForSeconds(0.5f);
		reelset.PopulateWithOverlays();
		yield break;
	}

	/// <summary>
	/// With any substitution list, the deferred completion comes about 0.7 s after the first call:
	/// 0.2 s here plus 0.5 s in PlaceSubs.
	/// </summary>
	IEnumerator ConvertSymbols (Reelset reelset) {
		yield return new WaitForSeconds (0.2f);
		yield return StartCoroutine(PlaceSubs(reelset));
		convertSymbols = false;
		SpinCompleted(reelset);
	}

	protected override void SpinCompleted (Reelset reelset) {
		if (convertSymbols) {
			StartCoroutine(ConvertSymbols(reelset));
			return;
		}
		base.SpinCompleted (reelset);
		// When the win qualifies, the cat looks at the reels and a win effect is generated for
		// currentWin.
		if (CanTriggerWinEffect (reelset)) {
			GetInstance<WWMainAnimations>().PlayCatReelsAnim();
			PMWinEffect.GenerateWinEffect(reelset, currentWin);
		}
	}
}
