// Stand-in for NGUI's UILabel: keeps the text, the shrink-to-fit flag and the line width the code sets.
using UnityEngine;

public class UILabel : UIWidget
{
	[SerializeField] string mText = "";
	[SerializeField] bool mShrinkToFit;
	[SerializeField] int mLineWidth;

	public string text
	{
		get { return mText; }
		set { mText = value ?? ""; }
	}

	public bool shrinkToFit
	{
		get { return mShrinkToFit; }
		set { mShrinkToFit = value; }
	}

	public int lineWidth
	{
		get { return mLineWidth; }
		set { mLineWidth = value; }
	}
}
