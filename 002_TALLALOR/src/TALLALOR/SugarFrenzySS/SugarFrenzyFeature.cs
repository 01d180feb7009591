/*
 * Runs the Sugar Frenzy bonus reelset. The generic event handler patches each outcome with symbol
 * substitutions taken from the game network and shows the network's win counter when a spin
 * completes. SugarFrenzyFeature holds the reelset and label and starts the first spin one second
 * after it wakes.
 */
using UnityEngine;
using System.Collections;

namespace TALLALOR.SugarFrenzySS {
	
	public class SugarFrenzyEventHandler<GameplayType, GameNetworkType> : DefaultEventHandler<GameplayType> 	
		where GameplayType : PMComponent, IDefaultGameplay
		where GameNetworkType : BaseGameNetwork 
	{
		/// <summary>
		/// The strips are rebuilt on each spin, so the last spin's substitutions leave them.
		/// </summary>
		public override void OnSpinStart(Reelset reelset, int reelID) {
			base.OnSpinStart(reelset, reelID);
			if (reelID == 0)
				reelset.currentReelIDs = null;
		}

		/// <summary>
		/// Substitutions are written into the target items before the base handler runs. Each
		/// symbol name is turned into an ID through the reelset's symbol table. PMNetwork.Instance
		/// must be a GameNetworkType here.
		/// </summary>
		public override void OnOutcomeSet(Reelset reelset) {
			foreach (BaseGameNetwork.SugarFrenzySubTriple sub in (PMNetwork.Instance as GameNetworkType).sugarfrenzysubs)
				reelset.SetTargetReelItem(sub.reel, sub.pos, reelset.symbols.GetSymbolID(sub.symbol));
			base.OnOutcomeSet(reelset);
		}

		protected override void SpinCompleted(Reelset reelset) {
			// The format always shows at least one digit, so a zero counter reads "0", and it adds
			// no group separators.
			PMComponent.GetInstance<SugarFrenzyFeature>().winLabel.text = (PMNetwork.Instance as GameNetworkType).sugarFrenzyWinCounter.ToString("###########0");
			base.SpinCompleted(reelset);
		}
	}

	[PMRegisterBase(true)]
	public class SugarFrenzyFeature : PMComponent {

		public Reelset mainReelset = null;
		
		public UILabel winLabel = null;

		/// <summary>
		/// BlockModal stays set for the whole one-second delay and is cleared just before the spin
		/// is requested.
		/// </summary>
		protected override void Awake() {
			base.Awake();
			BlockModal = true;
			StartCoroutine(DelayedSpin());
		}
		
		private IEnumerator DelayedSpin() {
			yield return new WaitForSeconds(1.0f);
			BlockModal = false;
			PMComponent.GetInstance<BaseSpinReelset>().Spin();
		}
	}
}
