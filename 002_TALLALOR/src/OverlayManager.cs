using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The overlays a reelset can show over its symbols, the overlay twin of SymbolManager: each
/// OverlayData points back here, and a change to its symbol link marks the links dirty so the
/// reelset rebuilds them.
/// </summary>
[ExecuteInEditMode]
public class OverlayManager : MonoBehaviour {

	[SerializeField]
	private List<OverlayData> overlays = new List<OverlayData>();

	[HideInInspector]
	public bool dirtyLinks = true;

	public int OverlayCount {
		get { return overlays.Count; }
	}

	public OverlayData GetOverlayData(int id) {
		if (id < overlays.Count && id >= 0)
			return overlays[id];
		return null;
	}

	public void Awake() {
		foreach (var overlay in overlays)
			overlay.owner = this;
		dirtyLinks = true;
	}
}
