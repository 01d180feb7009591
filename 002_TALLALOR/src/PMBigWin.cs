using UnityEngine;
using System.Collections;

/// <summary>
/// The big-win banner: placed over the reels, shown for a moment, then released.
/// </summary>
[PMRegisterBase(true)]
public class PMBigWin : PMComponent
{
	public float showSeconds = 2f;

	protected virtual void Start()
	{
		StartCoroutine(Dismiss());
	}

	protected virtual IEnumerator Dismiss()
	{
		yield return new WaitForSeconds(showSeconds);
		Release();
	}

	public virtual void AdjustPosition(Reelset r, Vector3 pos)
	{
		transform.localPosition = MoveToReelsetPosition(r, pos);
	}
}
