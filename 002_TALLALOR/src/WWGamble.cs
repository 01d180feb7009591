/*
 * Drives the card-gamble screen. On start it freezes the reels and main animations. In each round
 * a dealer card is dealt, the player picks one of four cards, and the cards then animate back.
 * oldCards records the five cards shown in a round so ResetAllCards can hide them. Reset waits
 * until the reverse animations have set cardsReseted. After five straight wins ResetData presses
 * KeepWin by itself.
 */
using UnityEngine;
using System.Collections;

public class WWGamble : PMGamble {
	
	public Animation dealerAnim;
	public GameObject dealerCards;
	public GameObject[] playerCards;
	public UIImageButton doubleButton;
	public GameObject dealerLabel;
	public AudioClip gambleTrack;
	public AudioClip dropDownSound;
	public AudioClip riseUpSound;
	public GameObject background;
	
	/// <summary>
	/// Playback speed for all card and dealer animations; rewinding uses its negative.
	/// </summary>
	public float cardAnimSpeed = 1.2f;
	
	[HideInInspector]
	public bool canClickCards = false;
	
	/// <summary>
	/// Slot 0 holds the dealer card, slot 1 the player's chosen card, and slots 2 to 4 the other
	/// three player cards.
	/// </summary>
	GameObject[] oldCards;
	GameObject oldCard;
	
	WWMainAnimations anims;
	/// <summary>
	/// False while the cards animate back, true once they are hidden; Reset polls it.
	/// </summary>
	bool cardsReseted = false;
	
	void Start()
	{
		Reelset r = PMSharedData.GetAllReelsets()[0];
		r.TerminateAnimations(false);
		r.ClearPaylineBoxes();
		r.FullHighlight();
		r.GetComponent<PaylineAnimator>().StopAllPaylineAnims();
		
		anims = GetInstance<WWMainAnimations>(true);
		anims.StopAnims();
		anims.enabled = false;
		PMMusicSource.instance.PlayDelayedSound(dropDownSound, 0.5f, false, true);
		
		// After this many consecutive wins, ResetData collects the win automatically.
		maxGambles = 5;
		
		oldCards = new GameObject[5];
		
		// Without a transition, the gamble music and the first dealer deal start at once.
		if(!usingTransition)
			TransitionCompleted();
		
		foreach(GameObject g in playerCards) {
			g.GetComponent<Animation>()["WW_CardAnimation"].speed = cardAnimSpeed;
		}
		
		dealerAnim.GetComponent<Animation>()["DealerAnim"].speed = cardAnimSpeed;
	}
	
	protected override void UpdateValues(float value)
	{
		// A win of 1234567 shows as 1,234,567, or as 1234567 when noCommas is set. The second
		// label shows the doubled amount.
		string format = noCommas ? "########0" : "###,###,##0";
		string gamble_amount = "";
		if(includeText)
			gamble_amount = "Gamble Amount:";
		transform.GetChild(0).FindChild("GambleValue").GetComponent<UILabel>().text = gamble_amount + PMSharedData.playerWin.ToString(format);
		if(includeText)
			gamble_amount = redBlackPrefix;
		transform.GetChild(0).FindChild("DoubleValue").GetComponent<UILabel>().text = gamble_amount + (PMSharedData.playerWin * 2f).ToString(format);
	}

	
	public void PlayEndAnim()
	{
		var panelTweens = transform.GetChild(0).GetComponents<iTweenEvent>();
		var background_tweens = background.GetComponents<TweenAlpha>();
		// Index 1 picks the second TweenAlpha and the second iTweenEvent, so each object needs at
		// least two.
		background_tweens[1].enabled = true;
		panelTweens[1].Play();
		
		PMMusicSource.instance.StopSound();
		
		PMMusicSource.instance.PlayOneShot(riseUpSound);
	}
	
	public override IEnumerator Dismiss()
	{	
		if (PMSharedData.gameTypeSS == false)
			updateBalance = true;
		PlayEndAnim();
		// The one-second wait lets the end animation play before the main animations resume and
		// the gamble is released.
		yield return new WaitForSeconds(1.0f);
		anims.enabled = true;
		this.Release();
		PMSharedData.playerBalance.UpdateListeners();
		PMSharedData.playerWin.UpdateListeners();
	}
	
	public override IEnumerator Reset()
	{
		yield return new WaitForSeconds(ResetDelay());
		
		// The cards must be fully turned back before the buttons return for the next round.
		while (cardsReseted == false)
			yield return null;
		
		ResetData();
	}
	
	protected override float ResetDelay()
	{
		return 0.0f;
	}
	
	protected override void ResetResult()
	{
		
	}
	
	protected override void FillHistory()
	{
	}
	
	public void ShowResult(string dealerCard, string playerCard)
	{
	}
	
	public void ShowDealerCard(string card)
	{
		// Hides the previous dealer card, then finds the new one by its card code under the
		// dealer's card holder.
		if(oldCard != null) {
			oldCard.SetActive(false);
		}
		
		dealerAnim.Stop();
		dealerAnim.Play("DealerAnim");
		
		oldCard = dealerCards.transform.FindChild("Card").GetChild(0).FindChild(card).gameObject;
		oldCard.SetActive(true);
		oldCards[0] = oldCard;
		dealerAnim.GetComponent<Animation>()["DealerAnim"].speed = cardAnimSpeed;
		dealerCards.GetComponent<Animation>()["WW_CardAnimation"].speed = cardAnimSpeed;
		dealerCards.GetComponent<Animation>().Play();
		
		// Only from here on may the player pick a card.
		canClickCards = true;
		
	}
	
	public void ShowPlayerCard(string card, int position, string[] cards)
	{
		StartCoroutine(PlayerCards(card, position, cards));
	}
	
	IEnumerator PlayerCards(string card, int position, string[] cards)
	{
		// The chosen position shows the player's card. The other three positions, in order, take
		// cards[0..2], 0.25 seconds apart.
		oldCards[1] = playerCards[position].transform.FindChild("Card").GetChild(0).FindChild(card).gameObject;
		oldCards[1].SetActive(true);
		playerCards[position].GetComponent<Animation>()["WW_CardAnimation"].speed = cardAnimSpeed;
		playerCards[position].GetComponent<Animation>().Play();
        
		yield return new WaitForSeconds(0.25f);
		
		for(int j=0,i=0; i<4; i++) {
			if(i == position) continue;
			
			oldCards[j + 2] = playerCards[i].transform.GetChild(0).GetChild(0).FindChild(cards[j]).gameObject;
			oldCards[j + 2].SetActive(true);
			j++;
			
			playerCards[i].GetComponent<Animation>()["WW_CardAnimation"].speed = cardAnimSpeed;
			playerCards[i].GetComponent<Animation>().Play("WW_CardAnimation");
			
			if(playerCards[i].GetComponent<Animation>().isPlaying) {
				yield return new WaitForSeconds(0.25f);
			}
		}
	}
	
	public void ResetCards()
	{
		StartCoroutine(ResetAllCards());
	}
	
	IEnumerator ResetAllCards()
	{
		cardsReseted = false;
		yield return new WaitForSeconds(1.0f);
		// Starting each deal animation at the clip's end with a negative speed plays it backwards.
		dealerAnim.GetComponent<Animation>()["DealerAnim"].time = dealerAnim.GetComponent<Animation>()["DealerAnim"].length;
		dealerAnim.GetComponent<Animation>()["DealerAnim"].speed = -cardAnimSpeed;
		dealerAnim.Play();
		
		dealerCards.GetComponent<Animation>()["WW_CardAnimation"].time = dealerCards.GetComponent<Animation>()["WW_CardAnimation"].length;
		dealerCards.GetComponent<Animation>()["WW_CardAnimation"].speed = -cardAnimSpeed;
		dealerCards.GetComponent<Animation>().Play();
		
		for(int i=0; i<4; i++) {
			playerCards[i].GetComponent<Animation>()["WW_CardAnimation"].time = playerCards[i].GetComponent<Animation>()["WW_CardAnimation"].length;
			playerCards[i].GetComponent<Animation>()["WW_CardAnimation"].speed = -cardAnimSpeed;
			playerCards[i].GetComponent<Animation>().Play();
		}
					
		// A 1.2 s clip at speed 1.2 takes 1 s to rewind.
		yield return new WaitForSeconds(dealerAnim.GetComponent<Animation>()["DealerAnim"].length / cardAnimSpeed);
			
		foreach(GameObject g in oldCards) {
			g.SetActive(false);
		}
		
		cardsReseted = true;
	}
	
	public void DisableDoubleButton()
	{
		doubleButton.IsInactive = true;
		// Disabling the dealer's collider stops WWDealerClick from dealing again during a round.
		GetComponentInChildren<WWDealerClick>().gameObject.GetComponent<BoxCollider>().enabled = false;
	}
	
	protected override void ResetData()
	{
		// On the maxGambles-th straight win, KeepWin is clicked automatically and nothing else is
		// reset.
		if(maxGambles > 0 && winsInARow == maxGambles) {
			transform.GetChild(0).FindChild("KeepWin").SendMessage("OnClick", SendMessageOptions.RequireReceiver);
			return;
		}
		
		transform.GetChild(0).FindChild("KeepWin").GetComponent<UIImageButton>().IsInactive = false;
		doubleButton.IsInactive = false;
		doubleButton.gameObject.transform.FindChild("Particle System").gameObject.SetActive(true);
		doubleButton.gameObject.GetComponent<Animation>().Play();
		dealerAnim.Stop();
		GetComponentInChildren<WWDealerClick>().gameObject.GetComponent<BoxCollider>().enabled = true;
		dealerAnim.Play("ClickDealer");
		
		SwitchLabel();
	}
	
	public void SwitchLabel()
	{
		// The dealer label shows only while the double button can be pressed.
		dealerLabel.SetActive(!doubleButton.IsInactive);
	}
	
	public override void TransitionCompleted()
	{
		PMMusicSource.instance.PlaySound(gambleTrack, true, false, gameObject);
		// Presses the double button's WWGambleSelection as if it had been clicked.
		doubleButton.GetComponent<WWGambleSelection>().ClickButton();
	}
}
