/*
 * Click handler that sets the parent's PlayerBetLines to 100 lines and to the last index of Bets.
 */
using UnityEngine;

public class MaxBet : MonoBehaviour {

	void OnClick() {
		PlayerBetLines lines = transform.parent.gameObject.GetComponent<PlayerBetLines>();
		lines.BetLines = 100;
		lines.ActiveBet = lines.Bets.Count-1;
	}
}
