// Stand-in for NGUI's UIAtlas: keeps the atlas material; a Sprite is one region of it, with its inner rectangle in pixels.
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
	public Material spriteMaterial;

	[System.Serializable]
	public class Sprite
	{
		public Rect inner;
	}
}
