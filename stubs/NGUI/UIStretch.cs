// Stand-in for NGUI's UIStretch: keeps the camera and style the code sets; nothing is resized.
using UnityEngine;

public class UIStretch : MonoBehaviour
{
	public enum Style
	{
		None,
		Both
	}

	public Camera uiCamera;
	public Style style = Style.None;
}
