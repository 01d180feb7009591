// Stand-in for NGUI's UIStretch: keeps the camera and style the code sets; nothing is resized.
using UnityEngine;

public class UIStretch : MonoBehaviour
{
	public enum Style
	{
		None,
		Horizontal,
		Vertical,
		Both
	}

	public Camera uiCamera;
	public Style style = Style.None;
}
