/*
 * Runs the main screen's idle ambience: a firefly clip plus randomly timed loops for the tree
 * eyes, the spider and the cat. OnEnable starts all of them, and StopAnims stops them. The spider
 * loop shares spiderUp with WWSpiderUp, whose click raises a hanging spider early. CatClickAnim
 * pauses and resumes the random cat loop through the stored catAnim enumerator. PlayCatReelsAnim
 * interrupts the cat with a look at the reels.
 */
using System.Collections;
using UnityEngine;
using TALLALOR;

public class WWMainAnimations : PMComponent {

	public GameObject fireFly;
	public float fireFlySpeed;
	public Animation[] eyes;
	public GameObject spider;
	[HideInInspector]
	public bool spiderUp = true;
	public Animator cat;
	/// <summary>
	/// Built fresh in each OnEnable. CatClickAnim stops and restarts this same iterator, which
	/// continues after its last yield rather than rerunning its setup.
	/// </summary>
	private IEnumerator catAnim;

	void PlayFireflyAnim () {
		fireFly.GetComponent<Animation>()["FireFly"].speed = fireFlySpeed;
		fireFly.GetComponent<Animation>().Play();
	}

	public override void OnEnable () {
		catAnim = PlayRandomCatAnim();
		PlayFireflyAnim();
		StartCoroutine(PlayEyesAnim());
		StartCoroutine(PlaySpiderAnim());
		StartCoroutine(catAnim);
	}

	public void StopAnims () {
		fireFly.GetComponent<Animation>().Stop();
		foreach (Animation eye in eyes) {
			eye.Stop();
		}
		// Disabling the component does not stop its coroutines, so the loops are stopped here and
		// OnEnable starts them afresh.
		StopAllCoroutines();
		spider.transform.GetChild(0).gameObject.GetComponent<Animation>().Stop();
	}

	IEnumerator PlayEyesAnim () {
		while (enabled) {
			int rnd = Random.Range(0, 2);
			// Needs at least two eyes. A random eye plays only when neither is playing, and the
			// wait is that eye's clip length plus 1 to 10 s, so a 2 s clip waits 3 to 12 s.
			if (!eyes[0].isPlaying && !eyes[1].isPlaying) {
				eyes[rnd].Play();
			}
			yield return new WaitForSeconds(eyes[rnd].GetComponent<Animation>()["TreeEyesAnim"].length + Random.Range(1f, 10f));
		}
	}

	IEnumerator PlayRandomCatAnim () {

		int[] animHash = new int[2];
		
		cat.speed = 1f;
		
		animHash[0] = Animator.StringToHash("Cat_Firefly");
		animHash[1] = Animator.StringToHash("Cat_paw");

		// Both flags are cleared first, so the loop starts with no cat animation requested.
		foreach (int a in animHash) {
			cat.SetBool(a, false);
		}
		
		while (enabled) {
			// Each cycle waits 5 to 30 s, sets one of the two flags, waits the length of layer 0's
			// current state, then clears the flag.
			float frnd = Random.Range(5f, 30f);
			yield return new WaitForSeconds(frnd);
			
			int rnd = Random.Range(0, 2);
			
			cat.SetBool(animHash[rnd], true);
			
			AnimatorStateInfo state = cat.GetCurrentAnimatorStateInfo(0);
			float length = state.length;
			
			yield return new WaitForSeconds(length);
			
			cat.SetBool(animHash[rnd], false);
		}
	}
	
	public void CatClick () {
		if (!enabled) {
			return;
		}
		StartCoroutine(CatClickAnim());
	}
	
	IEnumerator CatClickAnim () {

		// Pauses the random loop so its flags don't compete with the click animation; the loop is
		// started again at the end.
		StopCoroutine(catAnim);

		int animHash = Animator.StringToHash ("Cat_paw");
		int idleHash = Animator.StringToHash ("Cat_idle");

		cat.SetBool(animHash, true);

		AnimatorStateInfo state = cat.GetCurrentAnimatorStateInfo(0);
		float length = state.length; 

		yield return new WaitForSeconds (length); 

		cat.SetBool(animHash, false);
		// After the paw, the idle flag is held for one state length before the random loop
		// resumes.
		cat.SetBool(idleHash, true);

		state = cat.GetCurrentAnimatorStateInfo(0);
		length = state.length; 

		yield return new WaitForSeconds (length); 

		cat.SetBool(idleHash, false);

		StopCoroutine(catAnim);
		StartCoroutine(catAnim);
	}

	IEnumerator PlaySpiderAnim () {
		while (enabled) {
			// Waits 5 to 20 s. If the spider is up, the clip is rewound, played for 1 s and frozen
			// at speed 0, so the spider hangs. After another 9 to 19 s, speed 1 lets the clip
			// finish, unless a WWSpiderUp click already did so and set spiderUp.
			float rnd = Random.Range(5f, 20f);
			yield return new WaitForSeconds(rnd);
			if (spiderUp) {
				spider.transform.GetChild(0).gameObject.GetComponent<Animation>()["SpiderAnim"].time = 0f;
				spider.transform.GetChild(0).gameObject.GetComponent<Animation>()["SpiderAnim"].speed = 1f;
				spider.transform.GetChild(0).gameObject.GetComponent<Animation>().Play();
				spiderUp = false;
				yield return new WaitForSeconds(1f);
				spider.transform.GetChild(0).gameObject.GetComponent<Animation>()["SpiderAnim"].speed = 0f;
			}
			rnd = Random.Range(9f, 19f);
			yield return new WaitForSeconds(rnd);
			if (!spiderUp) {
				spider.transform.GetChild(0).gameObject.GetComponent<Animation>()["SpiderAnim"].speed = 1f;
				spiderUp = true;
			}
		}
	}

	IEnumerator PlayCatLooking () {

		int[] animHash = new int[3];
		animHash[0] = Animator.StringToHash("Looking_at_reels");
		animHash[1] = Animator.StringToHash("Cat_Firefly");
		animHash[2] = Animator.StringToHash("Cat_paw");
		// The random-loop flags are cleared as well, so the look at the reels plays alone for one
		// state length.
		foreach (int a in animHash) {
			cat.SetBool(a, false);
		}
		
		cat.SetBool(animHash[0], true);
		AnimatorStateInfo state = cat.GetCurrentAnimatorStateInfo(0);
		yield return new WaitForSeconds(state.length);
		cat.SetBool(animHash[0], false);
	}

	public void PlayCatReelsAnim () {
		StartCoroutine(PlayCatLooking());
	}
}
