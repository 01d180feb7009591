/*
 * Collects the gamble win. When online, it reports the finish to the network, and in SS mode it
 * clears the pending win. It then plays the gamble end animation, and after one second re-enables
 * the payline animator and main animations and releases the gamble.
 */
using UnityEngine;
using System.Collections;

public class WWGambleKeepWin : PMGambleKeepWin {
	
	protected override IEnumerator FinishAndRelease()
	{
		yield return 0;
		
		if(PMNetwork.Instance.online) {
			if(PMSharedData.gameTypeSS == false)
				yield return StartCoroutine(PMNetwork.Instance.GambleFinish());
			else
				yield return StartCoroutine(PMNetwork.Instance.GambleFinishSS());
		}
		
		if(PMSharedData.gameTypeSS) {
			PMSharedData.pendingWinSS = 0.0f;
			PMSharedData.playerWin.Value = 0.0f;
		}
			
		GetInstance<WWGamble>(true).PlayEndAnim();
		yield return new WaitForSeconds(1f);
		Reelset r = PMSharedData.GetAllReelsets()[0];
		(r.gameObject.GetComponent("PaylineAnimator") as MonoBehaviour).enabled = true;
		
        (GetInstance<WWMainAnimations>(true).gameObject.GetComponent("WWMainAnimations") as MonoBehaviour).enabled = true;
		ReleaseInstance<PMGamble>();
	}
}
