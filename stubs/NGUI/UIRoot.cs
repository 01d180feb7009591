// Stand-in for NGUI's UIRoot: keeps the scaling style and manual height, and gives the height in use.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public enum Scaling
	{
		PixelPerfect,
		FixedSize
	}

	public Scaling scalingStyle = Scaling.PixelPerfect;
	public int manualHeight = 720;

	/// <summary>The virtual screen height: manualHeight when fixed, else the screen's own height.</summary>
	public int activeHeight
	{
		get { return scalingStyle == Scaling.FixedSize ? manualHeight : Screen.height; }
	}
}
