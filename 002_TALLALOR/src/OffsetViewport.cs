using UnityEngine;

/// <summary>
/// Shifts its camera's viewport by an offset in pixels (of pixelSize screen pixels each).
/// </summary>
public class OffsetViewport : MonoBehaviour
{
	public float pixelSize = 1f;
	public Vector2 offset;

	Rect baseRect;
	bool hasBase;

	public void Update()
	{
		var cam = GetComponent<Camera>();
		if (cam == null)
			return;

		if (!hasBase)
		{
			baseRect = cam.pixelRect;
			hasBase = true;
		}

		cam.pixelRect = new Rect(baseRect.x + offset.x * pixelSize, baseRect.y + offset.y * pixelSize, baseRect.width, baseRect.height);
	}
}
