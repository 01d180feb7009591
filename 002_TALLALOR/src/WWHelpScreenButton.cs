/*
 * Opens this button's help page. It hides every other button's page and clears its highlight,
 * shows this page, then hides the button menu.
 */
using UnityEngine;
using System.Collections.Generic;

public class WWHelpScreenButton : PMHelpScreenButton {

	void OnClick()
	{
		List<WWHelpScreenButton> buttons = GetInstances<WWHelpScreenButton>();
		foreach(WWHelpScreenButton button in buttons)
		{
			if(button == this) continue;
			
			if(button.screen) button.screen.SetActive(false);
			button.SetHighlight(false);
		}

		screen.SetActive(true);
		this.transform.parent.gameObject.SetActive(false);
	}
}
