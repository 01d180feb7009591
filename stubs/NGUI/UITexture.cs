// Stand-in for NGUI's UITexture: keeps the material the code reads and sets.
using UnityEngine;

public class UITexture : UIWidget
{
	[SerializeField] Material mMaterial;

	public Material material
	{
		get { return mMaterial; }
		set { mMaterial = value; }
	}
}
