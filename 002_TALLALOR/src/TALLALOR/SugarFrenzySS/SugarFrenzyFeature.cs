using UnityEngine;
using System.Collections;

namespace TALLALOR.SugarFrenzySS {
	
	public class SugarFrenzyEventHandler<GameplayType, GameNetworkType> : DefaultEventHandler<GameplayType> 	
		where GameplayType : PMComponent, IDefaultGameplay
		where GameNetworkType : BaseGameNetwork 
	{
		
	}

	[PMRegisterBase(true)]
	public class SugarFrenzyFeature : PMComponent {

		public Reelset mainReelset = null;
		
		public UILabel winLabel = null;

		protected override void Awake() {
			base.Awake();
			// Modals stay blocked for the one-second delay and are released just before the
			// feature reels spin by themselves.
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
