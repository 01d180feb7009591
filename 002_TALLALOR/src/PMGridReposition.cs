/*
 * On start, asks the UIGrid two levels up the hierarchy to lay out its children again.
 */
using UnityEngine;
using TALLALOR;

public class PMGridReposition : MonoBehaviour {

	void Start () {
		transform.parent.parent.GetComponent<UIGrid>().Reposition();
	}
}
