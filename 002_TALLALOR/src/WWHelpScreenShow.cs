/*
 * Stops and disables the main animations, then opens the help screen with a fade if one is set.
 */
using UnityEngine;

public class WWHelpScreenShow : MonoBehaviour {

	void OnClick()
	{
		PMComponent.GetInstance<WWMainAnimations>(true).StopAnims();
		(PMComponent.GetInstance<WWMainAnimations>(true).gameObject.GetComponent("WWMainAnimations") as MonoBehaviour).enabled = false;
		PMHelpScreen scr = PMComponent.GetInstance<PMBaseScreens>(true).helpScreen;
		if(scr!=null)
			PMTransition.CreateTransition<PMFadeTransition, PMHelpScreen>(scr);
	}
}
