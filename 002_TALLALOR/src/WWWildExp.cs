/*
 * Wild symbol hooks: a sound played once per spin, and an explosion clone.
 */
using UnityEngine;
using TALLALOR;

public class WWWildExp : MonoBehaviour {
	
	public AudioClip sound;
	public GameObject explosion;

	public void PlaySound () {
		// wildFlag is reset in WWGameplay.SpinStarted, so only the first call in a spin is heard,
		// at half volume.
		if (!PMComponent.GetInstance<WWGameplay>().wildFlag) {
			PMMusicSource.instance.PlayOneShot(sound, 0.5f);
			PMComponent.GetInstance<WWGameplay>().wildFlag = true;
		}
	}

	public void Explode () {
		GameObject go = Instantiate(explosion, explosion.transform.position, explosion.transform.rotation) as GameObject;
		// Activated so the clone shows even if the template object is inactive.
		go.SetActive(true);
	}
}
