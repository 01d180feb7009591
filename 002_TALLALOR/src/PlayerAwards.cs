/*
 * Shows awards won over total awards on the child Value label, refreshed every FixedUpdate, and
 * gets a PMStandaloneAwards instance on click.
 */
using UnityEngine;

public class PlayerAwards : PMComponent {

	protected UILabel valueLabel;
	public string separator = "/";


	// Use this for initialization
	void Start () {
		valueLabel = transform.FindChild("Value").GetComponent<UILabel>();
		UpdateValue();
	}
	
	protected virtual void UpdateValue() {
		if (PMAward.awards != null) {
			valueLabel.text = PMAward.awardsWon+separator+PMAward.awards.Count;
		} else {
			// With no award list, it shows 0/0.
			valueLabel.text = "0"+separator+"0";
		}
	}

	void FixedUpdate() {
		UpdateValue();
	}

	// A tap opens the awards list.
	void OnClick() {
		GetInstance<PMStandaloneAwards>(true, true);
	}
}
