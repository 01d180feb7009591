/*
 * Spin button effects: a start sound on Start, and a click animation with a delayed explosion when
 * all reelsets are stopped and autoplay is off. An idle reminder sound plays when the idle timer
 * runs out. The timer runs down only outside autoplay, and enabling the button or clicking it
 * resets the timer.
 */
using System.Collections;
using UnityEngine;
using TALLALOR;

public class WWSpinButton : PMComponent {
	
	public GameObject explosionPrefab;
	public Transform explosionTransform;
	public float explosionDelay;

	public AudioClip startSound;
	public AudioClip idleSound;

	/// <summary>
	/// Seconds left until the idle sound: 30 after enabling or a click, 60 after the sound plays.
	/// </summary>
	private float idleTime = 0f;

	void Start () {
		PMMusicSource.instance.PlaySound(startSound, true, false);
	}

	public override void OnEnable () {
		idleTime = 30f;
	}
	
	private void OnClick () {
		if (!GetInstance<WWGameplay>().AllReelsetsStopped() || PMSharedData.autoPlay) {
			return;
		}
		idleTime = 30f;
		GetComponent<Animation>().Play();
		StartCoroutine(Explode());
	}
	
	IEnumerator Explode () {
		yield return new WaitForSeconds(explosionDelay);
		// The spawned explosion isn't destroyed here.
		InstantiatePrefab(explosionPrefab, explosionTransform);
	}

	void Update () {
		if (!PMSharedData.autoPlay) {
			idleTime -= Time.deltaTime;
		} else {
			idleTime = 30f;
		}
		// With no clicks, the sound plays 30 s after enabling and then every 60 s; autoplay holds
		// the timer at 30.
		if (idleTime <= 0f) {
			PMMusicSource.instance.PlayOneShot(idleSound, 1f);
			idleTime = 60f;
		}
	}
}
