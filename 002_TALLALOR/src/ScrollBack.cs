/*
 * Pans a background camera sideways between panels, following drags and then snapping to the
 * nearest panel when the press is released.
 */
using UnityEngine;

public class ScrollBack : PMComponent
{
	public Camera backCamera;

	public float leftPanels;

	public float rightPanels;

	public float threshold = 0.1f;

	public float limit = 1.333333f;

	public float target;

	public float aspect = 1.333333f;

	public SpriteAnimation leftArrow;

	public SpriteAnimation rightArrow;

	private bool mousedown;

	private void Start()
	{
		// For a 4:3 screen the limit is 2.666666 - 1.333333 = 1.333333; for 16:9 it is about
		// 0.888889, so wider screens get less pan range.
		limit = 2.666666f - (float)Screen.width / Screen.height;
		target = backCamera.transform.localPosition.x;
	}

	private void FixedUpdate()
	{
		if (mousedown)
		{
			return;
		}
		Vector3 localPosition = backCamera.transform.localPosition;
		if (localPosition.x != target)
		{
			float step = Mathf.Abs(target - localPosition.x);
			// The camera eases by a tenth of the remaining distance, at least 0.01: from 0 toward
			// 1.333 the first step is 0.133.
			step = Mathf.Max(0.01f, step / 10f);
			if (localPosition.x < target)
			{
				localPosition.x = Mathf.Min(limit, Mathf.Min(target, localPosition.x + step));
			}
			if (localPosition.x > target)
			{
				localPosition.x = Mathf.Max(-limit, Mathf.Max(target, localPosition.x - step));
			}
			backCamera.transform.localPosition = localPosition;
		}
	}

	private void OnDrag(Vector2 delta)
	{
		Vector3 localPosition = backCamera.transform.localPosition;
		// Pixel movement is divided by screen height to turn it into camera units.
		float moved = delta.x / Screen.height;
		localPosition.x = Mathf.Min(Mathf.Max(-leftPanels * aspect, localPosition.x - moved), rightPanels * aspect);
		localPosition.x = Mathf.Min(limit, Mathf.Max(-limit, localPosition.x));
		backCamera.transform.localPosition = localPosition;
	}

	private void OnPress(bool down)
	{
		mousedown = down;
		if (!down)
		{
			Vector3 localPosition = backCamera.transform.localPosition;
			// With aspect 1.333, releasing at x = 0.5 gives 0.375 panels, so the offset is 0.375 ≥
			// 0.1 and the target becomes panel 1 (x = 1.333). Releasing at x = 0.1 gives 0.075 and
			// snaps back to 0.
			target = localPosition.x / aspect;
			float nearest = Mathf.Round(target);
			float offset = target - nearest;
			if (Mathf.Abs(offset) >= threshold)
			{
				if (offset > 0f)
				{
					target = (nearest + 1f) * aspect;
				}
				else
				{
					target = (nearest - 1f) * aspect;
				}
			}
			else
			{
				target = nearest * aspect;
			}
		}
	}
}
