/*
 * Re-enables the main animations that were paused for help, then releases the help screen with a
 * fade.
 */
using UnityEngine;

public class WWCloseHelpScreen : MonoBehaviour {

	
	void OnClick()
	{
		(PMComponent.GetInstance<WWMainAnimations>(true).gameObject.GetComponent("WWMainAnimations") as MonoBehaviour).enabled = true;
		PMComponent.GetInstance<PMHelpScreen>(true).ReleaseWithTransition<PMFadeTransition>();
	}

}
