/*
 * Runs the Witches Riches pick screen, where bottles are picked by the player or by AutoSelect
 * after a timeout. Start completes the transition when none is used, starts the ambient loops and
 * feature music, and enables bottle clicks. The static spinValues and multiplierValues are filled
 * by WWNetwork and read back in Close. EndFeature starts Close, which shows the totals and the win
 * panel, then hands the screen back to WWGameplay. Close releases this component and starts the
 * first free spin.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using TALLALOR;

[PMModalComponent(true)]
[PM2D(false)]
[PMSurviveDuel(false)]
public class WWWitchesRichesFeature : PMComponent
{
	public GameObject broom;
	public Animation catAnim;
	public Animation logoAnim;
	public GameObject spider;
	public GameObject[] lifeBottles;
	public GameObject winPanel;
	public UILabel spinsLabel;
	public UILabel multiplierLabel;

	public Animator witch;

	/// <summary>
	/// Static, so WWNetwork.PopulateWitchesRiches can write them without an instance.
	/// </summary>
	public static int[] spinValues = new int[3];
	public static int[] multiplierValues = new int[3];

	public AudioClip[] bubbleSounds;

	public AudioClip featureTrack;
	public AudioClip wonSound;
	public AudioClip freeGamesMusic;

	[HideInInspector]
	public int bottleLevel = 0;

	[HideInInspector]
	public bool canAutoPlay = true;
	
	void Start ()
	{
		if (!usingTransition)
		{
			TransitionCompleted();
		}

		StartCoroutine(AutoSelect());

		RandomWitchAnim();

		broom.GetComponent<Animation>()["BroomAnim"].speed = 0.5f;
		PMMusicSource.instance.PlaySound(featureTrack, true, false);

		StartCoroutine(PlayCatAnim());
		StartCoroutine(PlayLogoAnim());
		StartCoroutine(ActivateSpider());
		StartCoroutine(PlayBubbleSounds());

		WWBottleClick.canClick = true;
	}

	IEnumerator PlayBubbleSounds () {
		while(gameObject.activeSelf) {
			// Needs at least three clips. Each clip is followed by a wait of its length plus up to
			// 1.5 s, so the bubble sounds never overlap.
			int rnd = Random.Range(0,3);
			PMMusicSource.instance.PlayOneShot(bubbleSounds[rnd], 1f);
			yield return new WaitForSeconds(bubbleSounds[rnd].length + Random.Range(0f, 1.5f));
		}
	}

	void RandomWitchAnim () {
		int a, b;
		string[] anim = {"Idle", "Idle2"};
		// Sets one of Idle and Idle2 at random and clears the other.
		int rnd = Random.Range(0,2);
		a = Animator.StringToHash(anim[rnd]);
		b = Animator.StringToHash(anim[1-rnd]);

		witch.SetBool(a, false);
		witch.SetBool(b, true);
	}

	IEnumerator PlayCatAnim () {
		while (true) {
			// Loops until the coroutine is stopped, waiting 3 to 15 s plus the clip length between
			// plays.
			yield return new WaitForSeconds(Random.Range(3f, 15f));
			catAnim.Play();
			yield return new WaitForSeconds(catAnim.GetComponent<Animation>()["CatAnim"].length);
		}
	}

	IEnumerator PlayLogoAnim () {
		while (true) {
			yield return new WaitForSeconds(Random.Range(5f, 15f));
			logoAnim.Play();
			yield return new WaitForSeconds(logoAnim.GetComponent<Animation>()["LogoFeatureAnim"].length);
		}
	}

	IEnumerator ActivateSpider () {
		yield return new WaitForSeconds(Random.Range(1f, 15f));
		spider.SetActive(true);
	}
	
	IEnumerator AutoSelect ()
	{
		// After 30 s, three different children with a BoxCollider get AutoClick, 6 s apart. Each
		// pick is removed from the list so it can't be chosen twice.
		yield return new WaitForSeconds (30f);

		if (!canAutoPlay)
		{
			yield break;
		}

		var colliders = GetComponentsInChildren<BoxCollider>().ToList();
		int rnd = Random.Range(0, colliders.Count);
		colliders[rnd].gameObject.SendMessage("AutoClick");
		colliders.RemoveAt(rnd);
		
		yield return new WaitForSeconds (6f);
		
		if (!canAutoPlay)
		{
			yield break;
		}
		
		rnd = Random.Range(0, colliders.Count);
		colliders[rnd].gameObject.SendMessage("AutoClick");
		colliders.RemoveAt(rnd);
		
		yield return new WaitForSeconds (6f);
		
		if (!canAutoPlay)
		{
			yield break;
		}
		
		rnd = Random.Range(0, colliders.Count);
		colliders[rnd].gameObject.SendMessage("AutoClick");
		colliders.RemoveAt(rnd);
	}
	
	IEnumerator Close (float delay)
	{
		// For example, spin values 3, 3 and 4 give 10 free games, and multipliers 2, 1 and 1 give
		// x4 on the label.
		PMSharedData.freeGames = spinValues[0] + spinValues[1] + spinValues[2];
		PMSharedData.winMultiplier = multiplierValues[0] + multiplierValues[1] + multiplierValues[2];
		spinsLabel.text = "" + PMSharedData.freeGames;
		multiplierLabel.text = "x" + PMSharedData.winMultiplier;
		yield return new WaitForSeconds(3.5f);
		WWBottleClick[] bottles = GetComponentsInChildren<WWBottleClick>();
		foreach (WWBottleClick b in bottles) {
			b.StopAnim();
		}
		// The feature track stops before the win panel and won sound; after the delay, the
		// free-games music replaces it.
		PMMusicSource.instance.StopSound();
		winPanel.SetActive(true);
		PMMusicSource.instance.PlayOneShot(wonSound, 1f);
		yield return new WaitForSeconds(delay);
		PMMusicSource.instance.StopSound();
		PMMusicSource.instance.PlaySound(freeGamesMusic, true, false);
		// Gameplay objects and labels are restored and this component released before the first
		// free spin is started.
		GetInstance<WWGameplay>().SetObjectsState(true);
		GetInstance<WWGameplay>().SetLabelContent(true);
		Release();
		GetInstance<WWSpinReelset>().Spin();
	}
	
	public void EndFeature ()
	{
		// Uses a 2.5 s pause after the win panel appears.
		StartCoroutine(Close(2.5f));
	}
}
