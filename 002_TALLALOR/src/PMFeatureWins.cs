/*
 * Counts a label up from zero to the shared player win, then fades itself away. Start reads the
 * target, optionally sizes a dark backdrop over every reelset, and starts counting at once unless
 * a transition will call TransitionCompleted later. FixedUpdate only advances the count once
 * TransitionCompleted has set countStarted. When the count reaches the target it notifies the
 * player-win component and runs DelayedDismiss, which re-enables gambling and releases the object
 * after a fade.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[PMModalComponent(true)]
[PMRegisterBase(true)]
public class PMFeatureWins : PMComponent 
{
	protected float target;
	protected float current;
	protected float minDecrease;
	
	public UILabel label;
	public GameObject FX;
	protected bool countStarted;
	protected bool terminated;

	public bool autoDarkBackground = true;

	public bool canUseTransition = true;

	public string formatString = "###########0";

	protected virtual void Start()
	{
		target = PMSharedData.playerWin;
		current = 0;
		
		// Smallest step per physics tick, target / 6000; for a target of 600 the count never moves
		// by less than 0.1.
		minDecrease = target / (60.0f * 100);
		if (label == null)
			label = transform.FindChild("Label").GetComponent<UILabel>();
			
		if (autoDarkBackground)
			PMCore.ForEachReelset(PMSharedData.GetAllReelsets(), delegate(Reelset r)
			{
				// Half a reel gap, divided over the reel count, is trimmed from each side, so the
				// backdrop spans the reel area in this object's local space.
				float reelInset = r.reelGap * 0.5f / r.ReelsCount;
				Vector3 pos1 = transform.InverseTransformPoint(r.transform.parent.TransformPoint(new Vector3(reelInset, 0.0f, 0.0f)));
				Vector3 pos2 = transform.InverseTransformPoint(r.transform.parent.TransformPoint(new Vector3(1.0f - reelInset, 1.0f, 0.0f)));
				// Scales by the UIRoot's active height relative to 768 before applying size and
				// centre.
				float pixelsToUnitsMult = GetComponentInParent<UIRoot>().activeHeight / 768.0f;
				Transform darkbg = transform.FindChild("DarkBackground");
				darkbg.localScale = new Vector3(pixelsToUnitsMult * (pos2.x - pos1.x), pixelsToUnitsMult * (pos2.y - pos1.y), darkbg.localScale.z);
				darkbg.localPosition = new Vector3(pixelsToUnitsMult * 0.5f * (pos2.x + pos1.x), pixelsToUnitsMult * 0.5f * (pos2.y + pos1.y), darkbg.localPosition.z);
				return false;
			});
		
		if (!usingTransition)
			TransitionCompleted();
	}

	public override void TransitionCompleted ()
	{
		countStarted = true;
		PMSharedData.canGamble.Value = false;
		
		if (GetComponent<AudioSource>() != null)
		{
			PMMusicSource.instance.PlaySound(GetComponent<AudioSource>().clip, false, true, gameObject, 1.0f);
		}

		// With nothing to count there is no last step to dismiss on.
		if (target == 0)
			StartCoroutine(DelayedDismiss());
	}

	IEnumerator DelayedDismiss()
	{
		yield return new WaitForSeconds(1.0f);
		PMSharedData.canGamble.Value = true;
		var trans = PMTransition.CreateTransition<PMFadeTransition>(this);
		trans.onTransitionCompleted = this.Release;
	}

	public void Terminate()
	{
		// The next counting step lands on target and completes the count.
		terminated = true;
	}

	void FixedUpdate()
	{
		if (current == target)
		{	
			return;
		}
		float step = Mathf.Abs(target - current);
		// Each step is a 45th of the remaining gap, but at least minDecrease and never more than
		// the gap, so the last step lands exactly on target; from 0 toward 600 the first step is
		// about 13.33.
		step = Mathf.Min(step, Mathf.Max(step / 45.0f, minDecrease));
		if (countStarted)
			current = terminated ? target : current + step;
		label.text = current.ToString(formatString);
		
		if (current == target)
		{
			PMPlayerWin.GetInstance<PMPlayerWin>(true, true).CompleteCount();
			
			StartCoroutine(DelayedDismiss());
		}
	}
}
