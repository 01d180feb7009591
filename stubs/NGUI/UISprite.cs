// Stand-in for NGUI's UISprite: keeps the atlas, the sprite name and this project's frameID (the frame shown of a sprite sheet).
using UnityEngine;

public class UISprite : UIWidget
{
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName = "";
	[SerializeField] int mFrameID;

	public UIAtlas atlas
	{
		get { return mAtlas; }
		set { mAtlas = value; }
	}

	public string spriteName
	{
		get { return mSpriteName; }
		set { mSpriteName = value ?? ""; }
	}

	/// <summary>Not in stock NGUI: the index of the frame shown when the sprite is a sheet of frames.</summary>
	public int frameID
	{
		get { return mFrameID; }
		set { mFrameID = value; }
	}

	/// <summary>No sprite sizes are known here, so it only snaps position and size to whole pixels.</summary>
	public void MakePixelPerfect()
	{
		var p = transform.localPosition;
		var s = transform.localScale;
		transform.localPosition = new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), p.z);
		transform.localScale = new Vector3(Mathf.Max(1f, Mathf.Round(s.x)), Mathf.Max(1f, Mathf.Round(s.y)), s.z);
	}
}
