/*
 * One payline payout row, showing a symbol frame, a count such as "3x", a total such as "=12.5"
 * and a payline sprite. The setters do nothing until Awake has found the child widgets, while the
 * getters return the stored values.
 */
using UnityEngine;

public class PMPaylinePayout : MonoBehaviour {
	int symbolCount;
	float total;
	UISprite symbolSprite;
	UISprite paylineSprite;
	UILabel countLabel;
	UILabel totalLabel;
	bool ready = false;

	void Awake() {
		symbolSprite = transform.FindChild("Symbol").GetComponent<UISprite>();
		paylineSprite = transform.FindChild("Payline").GetComponent<UISprite>();
		countLabel = transform.FindChild("Count").GetComponent<UILabel>();
		totalLabel = transform.FindChild("Total").GetComponent<UILabel>();
		ready = true;
	}

	public int SymbolID {
		get {
			return symbolSprite.frameID;
		} set {
			if (!ready)
				return;
			symbolSprite.frameID = value;
			symbolSprite.MarkAsChanged();
		}
	}
	public int SymbolCount {
		get {
			return symbolCount;
		} set {
			if (!ready)
				return;
			symbolCount = value;
			countLabel.text = symbolCount + "x";
		}
	}
	public float Total {
		get {
			return total;
		} set {
			if (!ready)
				return;
			total = value;
			totalLabel.text = "=" + total;
		}
	}
	public string PaylineSprite {
		set {
			if (!ready)
				return;
			paylineSprite.spriteName = value;
		}
	}
}
