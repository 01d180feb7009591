using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Shows a reelset's winning lines one after the other, in a loop, until the next spin: each line
/// is highlighted and animated, then stopped once its animation has played.
/// </summary>
[RequireComponent(typeof(Reelset))]
public class PaylineAnimator : MonoBehaviour
{
	public float paylineTime = 1.5f;

	Reelset reelset;
	int current = -1;
	Coroutine cycle;

	Reelset Owner
	{
		get { return reelset ? reelset : (reelset = GetComponent<Reelset>()); }
	}

	List<int> WinningPaylines()
	{
		var result = new List<int>();
		var config = Owner.paylines.CurrentConfig;
		for (int i = 0; i < config.PaylineCount; i++)
		{
			var payline = config.GetPaylineData(i);
			if (payline != null && payline.Active)
				result.Add(i);
		}
		return result;
	}

	public void StartPaylineAnimation(float delay)
	{
		StopPaylineAnimation();

		foreach (var handler in Owner.handlers)
			handler.UpdatePaylines(Owner);

		var lines = WinningPaylines();
		if (lines.Count > 0 && gameObject.activeInHierarchy)
			cycle = StartCoroutine(Cycle(lines, delay));
	}

	IEnumerator Cycle(List<int> lines, float delay)
	{
		if (delay > 0f)
			yield return new WaitForSeconds(delay);

		while (true)
		{
			foreach (int id in lines)
			{
				current = id;
				Owner.AnimatePayline(id);

				foreach (var handler in Owner.handlers)
					handler.OnPaylineAnim(Owner, id);

				yield return new WaitForSeconds(paylineTime);

				while (!Owner.PaylineAnimationCompleted(id))
					yield return 0;

				// A single line stays on show until the next spin.
				if (lines.Count == 1)
					yield break;

				Owner.StopPaylineAnimation(id);
			}
		}
	}

	public void StopPaylineAnimation()
	{
		if (cycle != null)
			StopCoroutine(cycle);
		cycle = null;

		if (current >= 0)
			Owner.StopPaylineAnimation(current);
		current = -1;

		Owner.ClearPaylineBoxes();
	}

	public void StopAllPaylineAnims()
	{
		StopPaylineAnimation();

		foreach (int id in WinningPaylines())
			Owner.StopPaylineAnimation(id);

		Owner.FullHighlight();
	}
}
