/*
 * Controls a group of cameras. It passes pixel size and viewport offsets to the OffsetViewport
 * components beneath it, moves the depth of the two camera lists, and switches which list is
 * active. BringForward adds to offset so that ResetDepth can subtract the total and restore the
 * original depths.
 */
using UnityEngine;

public class PMCameraController : MonoBehaviour {

	//-------------------------------------------------
	public Camera[] clipCameras;
	public Camera[] noClipCameras;
	private Component[] viewports;
	
	//-------------------------------------------------
	[SerializeField] [HideInInspector] private float offset;
	
	[HideInInspector]
	public float horizontalStep = 0.145f;
	[HideInInspector]
	public float verticalStep = 0.029f;

	//-------------------------------------------------
	[SerializeField] [HideInInspector]	private float pixelSize = 1.504570e-005f;

	public float PixelSize {
		get { return pixelSize; }
		set {
			// Unchanged values are skipped; new ones reach every OffsetViewport child, inactive
			// ones included.
			if (pixelSize == value)
				return;
			pixelSize = value;
			OffsetViewport[] children = GetComponentsInChildren<OffsetViewport>(true);
			foreach (OffsetViewport child in children) {
				child.pixelSize = value;
			}
		}
	}

	//-------------------------------------------------
	private void Start() {}

	//-------------------------------------------------

	public void SetOffset(float x, float y) {
		if (!enabled)
			return;
		
		// The camera list is collected once, so cameras added later are not reached.
		if (viewports == null) 
		{
			viewports = GetComponentsInChildren(typeof(Camera), true);
		}
		
		if (viewports == null)
			return;
		
		foreach (Component subview in viewports) {
			OffsetViewport offsetView = subview.GetComponent<OffsetViewport>();
			// Only cameras that carry an OffsetViewport are moved, and Update is called so the
			// offset applies at once.
			if (offsetView) {
				offsetView.offset = new Vector2(x, y);
				offsetView.Update();
			}
		}
	}

	public void BringForward(float amount) {
		
		// For example, BringForward(2) then BringForward(3) raises each depth by 5 and leaves
		// offset at 5, and ResetDepth lowers each depth by 5 again.
		offset += amount;

		foreach( Camera clipCam in clipCameras ) clipCam.depth += amount;
		foreach( Camera noClipCam in noClipCameras ) noClipCam.depth += amount;
	}

	public void ResetDepth() {
		foreach( Camera clipCam in clipCameras ) clipCam.depth -= offset;
		foreach( Camera noClipCam in noClipCameras ) noClipCam.depth -= offset;
		
		offset = 0;
	}
	
	//-------------------------------------------------
	public void ActivateClipCameras()
	{
		foreach( Camera clipCam in clipCameras ) clipCam.gameObject.SetActive( true );
		foreach( Camera noClipCam in noClipCameras ) noClipCam.gameObject.SetActive( false );
	}
	//-------------------------------------------------
	public void ActivateNoClipCameras()
	{
		foreach( Camera clipCam in clipCameras ) clipCam.gameObject.SetActive( false );
		foreach( Camera noClipCam in noClipCameras ) noClipCam.gameObject.SetActive( true );
	}
	//-------------------------------------------------
	public void Hide()
	{
		foreach( Camera clipCam in clipCameras ) clipCam.gameObject.SetActive( false );
		foreach( Camera noClipCam in noClipCameras ) noClipCam.gameObject.SetActive( false );
	}
}
