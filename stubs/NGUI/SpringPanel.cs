// Stand-in for NGUI's SpringPanel: while enabled, eases its object's local position to the target, then turns itself off.
using UnityEngine;

public class SpringPanel : MonoBehaviour
{
	public Vector3 target = Vector3.zero;
	const float strength = 10f;

	void Update()
	{
		var now = transform.localPosition;
		var next = Vector3.Lerp(now, target, 1f - Mathf.Exp(-strength * Time.deltaTime));
		if ((next - target).magnitude < 0.01f)
		{
			next = target;
			enabled = false;
		}
		transform.localPosition = next;
	}
}
