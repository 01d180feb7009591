/*
 * Destroys target if set, otherwise this object's parent, on click.
 */
using UnityEngine;

public class CloseCurrentDialog : MonoBehaviour {
	public GameObject target;
	
	void OnClick() {
		if (target) {
			PMComponent.SafeDestroy(target);
		} else {
			PMComponent.SafeDestroy(transform.parent.gameObject);
		}
	}
}
