/*
 * Click handler that raises ActiveBet on the parent's PlayerBetLines by one.
 */
using UnityEngine;

public class IncreaseBet : MonoBehaviour {

	void OnClick() {
		PlayerBetLines lines = transform.parent.gameObject.GetComponent<PlayerBetLines>();
		lines.ActiveBet++;
	}
}
