using UnityEngine;

/// <summary>
/// Tints the cauldron's bubbles and smoke: its sprite, or its renderer's own material.
/// </summary>
public class WWColorTint : MonoBehaviour
{
	public void UpdateColor(Color color)
	{
		var sprite = GetComponent<UISprite>();
		if (sprite)
			sprite.color = color;

		var renderer = GetComponent<Renderer>();
		if (renderer)
			renderer.material.color = color;
	}
}
