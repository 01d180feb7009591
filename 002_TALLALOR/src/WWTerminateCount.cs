/*
 * Cuts count-ups short on click: a PMCounter among the children and a PMFeatureWins on this object
 * are each terminated if present.
 */
using UnityEngine;
using TALLALOR;

public class WWTerminateCount : PMComponent {
	
	PMCounter counter;
	PMFeatureWins fCounter;
	
	/// <summary>
	/// Either one may be missing, so OnClick tests each before use.
	/// </summary>
	void Start () {
		counter = GetComponentInChildren<PMCounter>();
		fCounter = GetComponent<PMFeatureWins>();
	}
	
	void OnClick () {
		if (counter) {
			counter.Terminate();
		}
		if (fCounter) {
			fCounter.Terminate();
		}
	}
}
