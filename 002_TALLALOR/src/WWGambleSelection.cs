/*
 * Handles clicks on the gamble's dealer button and four player cards. A dealer click locks KeepWin
 * and the double button and deals PMGamble.gambleCard. A player click picks the player's card and
 * fills the other three positions with distinct cards, then compares ranks. A higher rank doubles
 * the win, an equal rank replays the round with no change, and a lower rank loses the win.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


[PMRegisterBase(true)]
public class WWGambleSelection : PMComponent {
	
	public enum SelectionType {
		dealer,
		player
	};
	
	public SelectionType sType;
	public int position;
	
	public UISprite gambleResult;
	
	/// <summary>
	/// Fifty-two card codes, four to a rank, from 2 up to A.
	/// </summary>
	string[] gambleResponse = new string[] {
							  "2C", "2H", "2D", "2S",
							  "3C", "3H", "3D", "3S",
							  "4C", "4H", "4D", "4S",
							  "5C", "5H", "5D", "5S",
							  "6C", "6H", "6D", "6S",
							  "7C", "7H", "7D", "7S",
							  "8C", "8H", "8D", "8S",
							  "9C", "9H", "9D", "9S",
							  "TC", "TH", "TD", "TS",
							  "JC", "JH", "JD", "JS",
							  "QC", "QH", "QD", "QS",
							  "KC", "KH", "KD", "KS",
							  "AC", "AH", "AD", "AS"
							  };
	
	string selection;
	int lastRand = -1;
	
	Dictionary<string, int> cardValues;
	
	void Start()
	{
		cardValues = new Dictionary<string, int>();
		int counter = 0;
		// Rank is the array position divided by 4, so 2C..2S map to 0, TC maps to 8 and AS maps to
		// 12.
		cardValues = gambleResponse.ToDictionary(s => s, s => counter++ / 4);
	}
	
	IEnumerator Lose(float delay)
	{
		if(delay > 0.0f)
			yield return new WaitForSeconds(delay);
		WWGamble owner = GetInstance<WWGamble>(true);
		PMMusicSource.instance.PlayOneShot(owner.gambleLostSound);
		// A loss zeroes the streak and the win before the Lost banner appears, then dismisses the
		// gamble.
		PMGamble.winsInARow = 0;
		PMSharedData.playerWin.Value = 0;
		yield return new WaitForSeconds(0.8f);
		gambleResult.spriteName = "Lost_text";
		gambleResult.gameObject.transform.parent.gameObject.SetActive(true);
		yield return new WaitForSeconds(1.0f);
		gambleResult.gameObject.transform.parent.gameObject.SetActive(false);
		StartCoroutine(owner.Dismiss());
	}
	
	IEnumerator Win(float multiplier, float delay, bool redraw = false)
	{
		WWGamble owner = GetInstance<WWGamble>(true);
		if(delay > 0.0f)
			yield return new WaitForSeconds(delay);
		owner.ResetCards();
		
		// A tie (redraw) skips the sound, streak, banner and doubling, but the cards still rewind
		// and a new round starts.
		if(!redraw) {
			PMMusicSource.instance.PlayOneShot(owner.gambleWonSound);
			PMGamble.winsInARow++;
		
			yield return new WaitForSeconds(0.8f);
			gambleResult.spriteName = "Won_text";
			gambleResult.gameObject.transform.parent.gameObject.SetActive(true);
		
			yield return new WaitForSeconds(1.0f);
			gambleResult.gameObject.transform.parent.gameObject.SetActive(false);
		}
		
		owner.transform.GetChild(0).FindChild("KeepWin").GetComponent<UIImageButton>().IsInactive = false;
		if(!redraw) {
			PMSharedData.playerWin.Value *= multiplier;
		}
		
		// Once the base class marks the gamble finished, the win is collected automatically after
		// one second.
		if(PMGamble.gambleFinished) {
			yield return new WaitForSeconds(1);
			StartCoroutine(GetInstance<WWGambleKeepWin>(true).FinishGamble());
		} else {
			StartCoroutine(owner.Reset());
		}
	}
	
	IEnumerator SelectOutcome()
	{		
		float bet = PMSharedData.playerWin;
		string playerChoice = "";
		string choiceType = "";
		string[] cards = new string[3];
		int rnd;
		
		// Offline, the player's card is any card except the dealer's.
		if(!PMNetwork.Instance.online) {
			do {
				rnd = Random.Range(0, gambleResponse.Length);
				selection = gambleResponse[rnd];
			} while(selection == PMSharedData.nextGamble);
		} else {
			// Online, whatever the network call leaves in nextGamble becomes the player's card,
			// and the saved dealer card is put back.
			string oldGamble = PMSharedData.nextGamble;
			if(PMSharedData.gameTypeSS == false)
				yield return StartCoroutine(PMNetwork.Instance.GambleWin(bet, choiceType, playerChoice, null, null));
			else
				yield return StartCoroutine(PMNetwork.Instance.GambleWinSS(bet, choiceType, playerChoice, null, null));
			selection = PMSharedData.nextGamble;
			PMSharedData.nextGamble = oldGamble;
		}
		
		// Each attempt takes three random bytes, one per filler card. It starts over if any card
		// repeats the player's card, the dealer's card or another filler.
		while(true) {
			System.Security.Cryptography.RNGCryptoServiceProvider rnd_ = new System.Security.Cryptography.RNGCryptoServiceProvider();
			
			byte[] rndbyte = new byte[3];
			rnd_.GetBytes(rndbyte);
			rnd_.Dispose();
			rnd = rndbyte[0] % gambleResponse.Length;
			
			cards[0] = gambleResponse[rnd];
			if(cards[0] == selection || cards[0] == PMSharedData.nextGamble)
				continue;
			
			rnd = rndbyte[1] % gambleResponse.Length;
			
			cards[1] = gambleResponse[rnd];
			if(cards[1] == selection || cards[1] == PMSharedData.nextGamble || cards[1] == cards[0])
				continue;
			
			rnd = rndbyte[2] % gambleResponse.Length;
			cards[2] = gambleResponse[rnd];
			if(cards[2] == selection || cards[2] == PMSharedData.nextGamble || cards[2] == cards[1] || cards[2] == cards[0])
				continue;
			
			break;
		}
		
		WWGamble gamble = GetInstance<WWGamble>(true);
		float delay = gamble.ResultDelay();
		gamble.ShowPlayerCard(selection, position, cards);
		// Only ranks are compared, so suits never decide: TH beats 9S, while 7C against 7D is a
		// tie.
		if(cardValues[selection] > cardValues[PMSharedData.nextGamble]) {
			
			StartCoroutine(Win(2, delay));
		} else if(cardValues[selection] == cardValues[PMSharedData.nextGamble]) {
			
			StartCoroutine(Win(2, delay, true));
		} else {
			
			StartCoroutine(Lose(delay));
		}
	}
	
	void DealerOutcome()
	{
		// Stores the dealer card in nextGamble, where SelectOutcome reads it for the comparison.
		PMSharedData.nextGamble = PMGamble.gambleCard;

		WWGamble gamble = GetInstance<WWGamble>(true);
		gamble.ShowDealerCard(PMSharedData.nextGamble);
	}
	
	void OnClick()
	{
		WWGamble gamble = GetInstance<WWGamble>(true);
		
		if(sType == SelectionType.dealer) {
			gamble.transform.GetChild(0).FindChild("KeepWin").GetComponent<UIImageButton>().IsInactive = true;
			
			if(this.GetComponent<Animation>().isPlaying) {
				this.GetComponent<Animation>().Stop();
				this.transform.FindChild("Particle System").gameObject.SetActive(false);
			}
			
			gamble.DisableDoubleButton();
			DealerOutcome();
		} else {
			// Clicks are ignored after a selection or before the dealer card shows. Clearing
			// canClickCards allows only one pick per deal.
			if(gamble.alreadySelected) return;
			if(!gamble.canClickCards) return;
			gamble.canClickCards = false;
			
			PMMusicSource.instance.PlayOneShot(gamble.gambleSelectSound);
			gamble.SwitchLabel();
			StartCoroutine(SelectOutcome());
			
		}
	}
	
	/// <summary>
	/// Lets other code trigger this selection as if it were clicked, as
	/// WWGamble.TransitionCompleted does.
	/// </summary>
	public void ClickButton()
	{
		OnClick();
	}

}
