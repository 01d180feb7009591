using UnityEngine;

/// <summary>
/// A sound set in the inspector either as a clip or as the Resources path of one.
/// </summary>
[System.Serializable]
public class PMPlaySoundRef
{
	public AudioClip clip;
	public string path;

	public AudioClip GetSound()
	{
		if (clip == null && !string.IsNullOrEmpty(path))
			clip = Resources.Load<AudioClip>(path);
		return clip;
	}
}
