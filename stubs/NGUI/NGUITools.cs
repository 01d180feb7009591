// Stand-in for NGUI's NGUITools: PlaySound plays a clip once on the scene's audio listener (or main camera).
using UnityEngine;

public static class NGUITools
{
	public static AudioSource PlaySound(AudioClip clip)
	{
		if (clip == null)
			return null;
		var listener = Object.FindObjectOfType<AudioListener>();
		var host = listener != null ? listener.gameObject : Camera.main != null ? Camera.main.gameObject : null;
		if (host == null)
			return null;
		var source = host.GetComponent<AudioSource>() ?? host.AddComponent<AudioSource>();
		source.PlayOneShot(clip, 1f);
		return source;
	}
}
