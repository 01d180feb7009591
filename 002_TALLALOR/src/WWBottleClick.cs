/*
 * Runs one pick in a three-pick bottle bonus. A click uses up the next life bottle and fixes a
 * free-spins and multiplier prize for that pick. It then starts timed coroutines for the
 * particles, the smoke color, the witch animation and the prize display. The static canClick flag
 * locks every bottle until ShowSpins finishes, about 3.25 seconds later. Prizes are stored by pick
 * number in the feature's static spinValues and multiplierValues arrays.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WWBottleClick : PMComponent
{
	/// <summary>
	/// Shared by all bottles, so a pick in progress blocks clicks on every other bottle.
	/// </summary>
	public static bool canClick = true;
	public GameObject cauldron;
	public Animator witch;
	private int spinsValue;
	private int multiplierValue;	
	public AudioClip bottleClick;
	public AudioClip spinsWon;
	public Light witchLight;
	public UILabel pickBottle;
	public GameObject staticWin;
	
	private bool autoClicked = false;
	
	/// <summary>
	/// Lets the feature pick a bottle without the click counting as the player's, so auto play
	/// stays on.
	/// </summary>
	void AutoClick() {
		autoClicked = true;
		OnClick();
		autoClicked = false;
	}
	
    void OnClick() {
		if(!canClick) return;
		
		// A real click turns auto play off.
		if(!autoClicked) {
			GetInstance<WWWitchesRichesFeature>(true).canAutoPlay = false;
		}
		
		canClick = false;
		pickBottle.enabled = false;			
		// Number of picks made so far, which indexes both the life bottle to animate and the prize
		// slot.
		int i = GetInstance<WWWitchesRichesFeature>(true).bottleLevel;
		
		if(i<3) {
			PMMusicSource.instance.PlayOneShot(bottleClick);
			GetInstance<WWWitchesRichesFeature>(true).lifeBottles[i].GetComponent<iTweenEvent>().Play();
			GetInstance<WWWitchesRichesFeature>(true).bottleLevel++;
			GetComponent<Collider>().enabled = false;		
			this.GetComponent<Animation>().Stop();
			
			transform.FindChild("Rays").GetComponent<iTweenEvent>().Stop();
			StartCoroutine(ShowParticleTrace());
			// Random.Range with int bounds excludes the upper bound, so offline a pick gets 1 to 9
			// spins and a multiplier of 1 or 2. Online, the prize already stored for this pick is
			// used.
			if(!PMNetwork.Instance.online) {
				spinsValue = Random.Range(1,10);
				multiplierValue = Random.Range(1,3);
				WWWitchesRichesFeature.spinValues[i] = spinsValue;
				WWWitchesRichesFeature.multiplierValues[i] = multiplierValue;
			} else {
				spinsValue = WWWitchesRichesFeature.spinValues[i];
				multiplierValue = WWWitchesRichesFeature.multiplierValues[i];
			}
			
			StartCoroutine(ShowSpins());
			StartCoroutine(ChangeSmokeColor());
			StartCoroutine(PlayWitchAnim());
			
			// On the third pick the prompt is hidden for good, and the feature ends while this
			// bottle's coroutines are still running.
			if(i == 2) {
				pickBottle.gameObject.SetActive(false);
				GetInstance<WWWitchesRichesFeature>(true).EndFeature();
			}
		}		
    }
		
	IEnumerator ShowParticleTrace()
	{
		GameObject trace = this.transform.FindChild("Particle System").gameObject;
		trace.SetActive(true);
		// Matches the 1.25 second delays in ChangeSmokeColor and ShowSpins, so the trace ends as
		// the prize appears.
		yield return new WaitForSeconds(1.25f);
		Destroy(trace);
	}
	
	IEnumerator ChangeSmokeColor() {	
		yield return new WaitForSeconds(1.25f);
		
		// The bottle's Rays color tints the witch light and the cauldron's bubbles, smoke and goo.
		Color mcolor = this.transform.FindChild("Rays").GetComponent<UISprite>().color;
		witchLight.color = mcolor;
		
		cauldron.transform.FindChild("Bubbles").GetComponent<WWColorTint>().UpdateColor(mcolor);
		cauldron.transform.FindChild("CauldronSmoke").GetComponent<WWColorTint>().UpdateColor(mcolor);
		
		mcolor = new Color(mcolor.r, mcolor.g, mcolor.b, 255);
		cauldron.transform.FindChild("goo1").GetComponent<UISprite>().color = mcolor;
		cauldron.transform.FindChild("goo2").GetComponent<UISprite>().color = mcolor;
	}
	
	IEnumerator PlayWitchAnim() {
		int move1 = Animator.StringToHash("Idle");
		int move2 = Animator.StringToHash("Idle2");
		
		yield return new WaitForSeconds(0);
		
		// Idle2 plays for 3.1 seconds, then the witch goes back to Idle.
		witch.SetBool(move1, false);
		witch.SetBool(move2, true);
		
		yield return new WaitForSeconds(3.1f);
		
		witch.SetBool(move2, false);
		witch.SetBool(move1, true);
	}
	
	
	IEnumerator ShowSpins() {
		WWWitchesRichesFeature wwFeature = GetInstance<WWWitchesRichesFeature>(true);
		
		// The prize goes first to the WIN object beside the bottle. After 1.25 s it also goes to
		// this bottle's own WIN child, which is animated and then hidden at the end.
		GameObject wonValues = this.transform.parent.FindChild("WIN").gameObject;
		
		wonValues.transform.FindChild("FreeSpinsValue").GetComponent<UILabel>().text = "" + spinsValue.ToString();
		wonValues.transform.FindChild("MultiplierValue").GetComponent<UILabel>().text = "x" + multiplierValue.ToString();
		
		yield return new WaitForSeconds(1.25f);
		
		PMMusicSource.instance.PlayOneShot(spinsWon);
		
		wonValues = this.transform.FindChild("WIN").gameObject;
		
		wonValues.transform.FindChild("FreeSpinsValue").GetComponent<UILabel>().text = "" + spinsValue.ToString();
		wonValues.transform.FindChild("MultiplierValue").GetComponent<UILabel>().text = "x" + multiplierValue.ToString();
		
		wonValues.GetComponent<Animation>().Play();
		
		yield return new WaitForSeconds(2f);
		int i = GetInstance<WWWitchesRichesFeature>(true).bottleLevel;		
		if(i<3) {
			pickBottle.enabled = true;
		}
		
		if(i==1) {
			pickBottle.text = "PICK AGAIN!";
			staticWin.SetActive(true);
		}
		
		// Running total over the picks so far: prizes of 5 spins x2 and 3 spins x1 show as 8 spins
		// and x3.
		int pendingSpin = 0;
		int pendingFactor = 0;

		for(int j=0;j<i;j++) {
			pendingSpin = pendingSpin + WWWitchesRichesFeature.spinValues[j];
			pendingFactor = pendingFactor + WWWitchesRichesFeature.multiplierValues[j];
		}
		
		staticWin.transform.FindChild("FreeSpinsValue").GetComponent<UILabel>().text = "" + pendingSpin;
		staticWin.transform.FindChild("MultiplierValue").GetComponent<UILabel>().text = "x" + pendingFactor;
		
		// Dims the picked bottle, then unlocks the other bottles.
		this.transform.FindChild("Sprite").GetComponent<UISprite>().color = new Color(1, 1, 1, 0.54f);
		
		canClick = true;
		wonValues.SetActive(false);
	}
	
	
	/// <summary>
	/// Stops this bottle's idle animation and ray tween without touching the click state.
	/// </summary>
	public void StopAnim()
	{
		if(this.GetComponent<Animation>().isPlaying) {
			this.GetComponent<Animation>().Stop();
		}
		
		transform.FindChild("Rays").GetComponent<iTweenEvent>().Stop();
	}
}
