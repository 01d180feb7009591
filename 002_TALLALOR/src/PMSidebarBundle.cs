/*
 * Repositions the parent UIGrid at start, unless manualReposition is set.
 */
using UnityEngine;
using TALLALOR;

public class PMSidebarBundle : PMComponent {

	public string bundleID = string.Empty;
	/// <summary>
	/// When true, Start leaves the grid layout untouched.
	/// </summary>
	public bool manualReposition = false;
	
	void Start () {
		if (!manualReposition) {
			Reposition();
		}
	}

	void Reposition () {
		transform.parent.GetComponent<UIGrid>().Reposition();
	}
}
