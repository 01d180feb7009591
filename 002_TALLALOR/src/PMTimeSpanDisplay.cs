/*
 * Shows displayValue as two-digit hours, minutes and seconds on the child labels h, m and s, and
 * rewrites them only when the tick count changes.
 */
using UnityEngine;
using System;

public class PMTimeSpanDisplay : MonoBehaviour {

	public TimeSpan displayValue;
	UILabel hLabel;
	UILabel mLabel;
	UILabel sLabel;
	
	void Start() {
		hLabel = transform.FindChild("h").GetComponent<UILabel>();
		mLabel = transform.FindChild("m").GetComponent<UILabel>();
		sLabel = transform.FindChild("s").GetComponent<UILabel>();
		
	}

	private long lastTicks;

	void FixedUpdate() {
		if (lastTicks == displayValue.Ticks) {
			return;
		}
		
		// Hours is the hour component only, so a span of 25 hours shows as 01.
		hLabel.text = displayValue.Hours.ToString("00");
		mLabel.text = displayValue.Minutes.ToString("00");
		sLabel.text = displayValue.Seconds.ToString("00");
		
		lastTicks = displayValue.Ticks;
	}
}
