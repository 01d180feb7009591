/*
 * Lets a click raise a hanging spider: the clip resumes, a sound plays, WWMainAnimations.spiderUp
 * is set so its loop won't raise it again, and an explosion is spawned and destroyed after expTime
 * seconds.
 */
using System.Collections;
using UnityEngine;
using TALLALOR;

public class WWSpiderUp : PMComponent {
	
	public GameObject explosionPrefab;
	public Transform explosionTransform;
	public float expTime;

	public AudioClip spiderSound;

	private void OnClick () {
		// Clicks are ignored while the spider is already up.
		if (GetInstance<WWMainAnimations>().spiderUp) {
			return;
		}
		transform.GetChild(0).GetComponent<Animation>()["SpiderAnim"].speed = 1f;
		PMMusicSource.instance.PlayOneShot (spiderSound, 1f);
		GetInstance<WWMainAnimations>().spiderUp = true;
		StartCoroutine(Explode());
	}

	IEnumerator Explode () {
		GameObject exp = InstantiatePrefab(explosionPrefab, explosionTransform);
		yield return new WaitForSeconds(expTime);
		Destroy(exp);
	}
}
