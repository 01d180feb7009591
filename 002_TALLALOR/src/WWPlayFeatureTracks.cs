/*
 * Plays startSound once at full volume on the shared music source.
 */
using UnityEngine;
using TALLALOR;

public class WWPlayFeatureTracks : MonoBehaviour {

	public AudioClip startSound;

	void PlayStartSound () {
		PMMusicSource.instance.PlayOneShot (startSound, 1f);
	}
}
