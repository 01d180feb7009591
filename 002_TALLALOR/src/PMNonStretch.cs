using UnityEngine;

/// <summary>
/// Keeps its object at the size it had on screen when it started, whatever stretching its parents
/// get later.
/// </summary>
public class PMNonStretch : PMComponent
{
	Vector3 startScale;
	bool started;

	protected virtual void Start()
	{
		startScale = transform.lossyScale;
		started = true;
	}

	protected virtual void LateUpdate()
	{
		if (!started || transform.parent == null)
			return;

		Vector3 parentScale = transform.parent.lossyScale;
		if (parentScale.x == 0f || parentScale.y == 0f || parentScale.z == 0f)
			return;

		transform.localScale = new Vector3(startScale.x / parentScale.x, startScale.y / parentScale.y, startScale.z / parentScale.z);
	}
}
