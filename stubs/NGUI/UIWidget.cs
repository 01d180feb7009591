// Stand-in for NGUI's UIWidget, the base of the widgets: keeps the colour the code sets; nothing is drawn.
using UnityEngine;

public abstract class UIWidget : MonoBehaviour
{
	[SerializeField] Color mColor = Color.white;

	public Color color
	{
		get { return mColor; }
		set { mColor = value; }
	}

	/// <summary>Nothing is drawn, so there is no geometry to rebuild.</summary>
	public void MarkAsChanged()
	{
	}
}
