/*
 * Forwards a dealer click to the double button's OnClick handler.
 */
using UnityEngine;

public class WWDealerClick : PMComponent {

	public GameObject doubleButton;

	void OnClick()
	{
		doubleButton.SendMessage("OnClick");
	}
}
