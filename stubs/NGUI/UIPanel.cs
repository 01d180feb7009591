// Stand-in for NGUI's UIPanel: keeps the clip rectangle (centre x, y and size z, w), the clip softness and the alpha.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	[SerializeField] Vector4 mClipRange;
	[SerializeField] Vector2 mClipSoftness;
	[SerializeField] float mAlpha = 1f;

	public Vector4 clipRange
	{
		get { return mClipRange; }
		set { mClipRange = value; }
	}

	public Vector2 clipSoftness
	{
		get { return mClipSoftness; }
		set { mClipSoftness = value; }
	}

	public float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}
}
