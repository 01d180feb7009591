/*
 * Shows four counters that follow the PMSharedData.maxiCash values. At start each counter begins
 * at 90% of its value and counts toward the full value; for example, 1000 starts at 900 and
 * targets 1000. A listener on each value resets that counter's target whenever the value changes.
 * Indices 0 to 3 map to MaxiLabel1 to MaxiLabel4.
 */
using UnityEngine;

public class PMMaxicashDisplay : PMComponent {
	public const float J1INC = 0.000735500f;
	public const float J2INC = 0.000575500f;
	public const float J3INC = 0.000439500f;
	public const float J4INC = 0.000225500f;
	PMCounter[] maxicashCounters = new PMCounter[4];
	
	void Start() {
		
		maxicashCounters[0] = transform.FindChild("MaxiLabel1").GetComponent<PMCounter>();
		maxicashCounters[1] = transform.FindChild("MaxiLabel2").GetComponent<PMCounter>();
		maxicashCounters[2] = transform.FindChild("MaxiLabel3").GetComponent<PMCounter>();
		maxicashCounters[3] = transform.FindChild("MaxiLabel4").GetComponent<PMCounter>();
		PMSharedData.maxiCash[0].RegisterListener(this, (value) => UpdateCounter(0));
		PMSharedData.maxiCash[1].RegisterListener(this, (value) => UpdateCounter(1));
		PMSharedData.maxiCash[2].RegisterListener(this, (value) => UpdateCounter(2));
		PMSharedData.maxiCash[3].RegisterListener(this, (value) => UpdateCounter(3));
		for (int i = 0; i < 4; i++) {
			maxicashCounters[i].CurrentValue = PMSharedData.maxiCash[i] * 0.9f;
			maxicashCounters[i].TargetValue = PMSharedData.maxiCash[i];
		}
	}

	void UpdateCounter(int id) {
		maxicashCounters[id].TargetValue = PMSharedData.maxiCash[id];
	}
}
