using UnityEngine;

public class MaxBet : MonoBehaviour {

	void OnClick() {
		PlayerBetLines s = transform.parent.gameObject.GetComponent<PlayerBetLines>();
		// Requests 100 lines and selects the last entry in Bets, the highest index.
		s.BetLines = 100;
		s.ActiveBet = s.Bets.Count-1;
	}
}
