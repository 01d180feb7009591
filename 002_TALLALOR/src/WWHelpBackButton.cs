/*
 * Hides this help page and shows its sibling Screen_Home page.
 */
using UnityEngine;

public class WWHelpBackButton : PMComponent {

	void OnClick() {
		this.transform.parent.parent.FindChild("Screen_Home").gameObject.SetActive(true);
		this.transform.parent.gameObject.SetActive(false);
	}
}
