using UnityEngine;

/// <summary>
/// Must sit under a parent holding PlayerBetLines; the property setter handles the bounds.
/// </summary>
public class IncreaseBet : MonoBehaviour {

	void OnClick() {
		PlayerBetLines s = transform.parent.gameObject.GetComponent<PlayerBetLines>();
		s.ActiveBet++;
	}
}
