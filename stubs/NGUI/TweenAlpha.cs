// Stand-in for NGUI's TweenAlpha: once enabled, fades the alpha of its object's widget (or panel) from `from` to `to` over `duration` seconds, then turns itself off.
using UnityEngine;

public class TweenAlpha : MonoBehaviour
{
	public float from = 1f;
	public float to = 1f;
	public float duration = 1f;
	float elapsed;

	void OnEnable()
	{
		elapsed = 0f;
	}

	void Update()
	{
		elapsed += Time.deltaTime;
		float t = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
		float alpha = Mathf.Lerp(from, to, t);
		var widget = GetComponent<UIWidget>();
		if (widget != null)
		{
			var c = widget.color;
			c.a = alpha;
			widget.color = c;
		}
		else if (GetComponent<UIPanel>() != null)
			GetComponent<UIPanel>().alpha = alpha;
		if (t >= 1f)
			enabled = false;
	}
}
