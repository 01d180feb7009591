/*
 * Forwards a cat click to WWMainAnimations.CatClick.
 */
using UnityEngine;

public class WWCatClick : PMComponent {

	void OnClick()
	{
		GetInstance<WWMainAnimations>(true).CatClick();
	}
}
