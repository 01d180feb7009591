/*
 * Keeps one persistent audio player with four sources: 0 and 1 alternate for music so a new clip
 * can crossfade against the old one, 2 carries long or looping effects and 3 one-shot effects.
 * Starting music flips lastSourceIndex; PlayCrossfadeSound sets volumeTransition to 1 and Update
 * ramps it down, fading the old source out and the new one in. Update also stops a channel once
 * its watched stop object is destroyed or inactive.
 */
using UnityEngine;
using System.Collections;

public class PMMusicSource : MonoBehaviour 
{
	/// <summary>
	/// Audio source for long sounds (some sound effects and music).
	/// </summary>
	public const int EFFECT_CHANNEL = 2;
	
	/// <summary>
	/// Audio source for one shot sounds.
	/// </summary>
	public const int EFFECT_ONE_SHOT = 3;

	/// <summary>
	/// Set when a new music clip has been started
	/// </summary>
	[HideInInspector]
	public bool changedSound;

	/// <summary>
	/// Set by the first Awake; later copies destroy their own GameObject, so the first one serves
	/// the whole game.
	/// </summary>
	static public PMMusicSource instance = null;
	
	AudioSource[] audioSources;
	/// <summary>
	/// Index 0 or 1 of the music source started last; during a fade the other one is the source
	/// fading out.
	/// </summary>
	int lastSourceIndex;
	
	/// <summary>
	/// Crossfade progress from 1 down to 0; while above 0, music volume changes go to crossVolume2
	/// instead of the sources.
	/// </summary>
	float volumeTransition;
	/// <summary>
	/// Target volumes of the outgoing (crossVolume1) and incoming (crossVolume2) music sources; -1
	/// means that side takes no part in the fade.
	/// </summary>
	float crossVolume1;
	float crossVolume2;
	/// <summary>
	/// Fade length in seconds; at or below 0.01 the fade ends in one frame.
	/// </summary>
	float crossDelta;
	
	float musicVolume;
	float soundVolume;
	/// <summary>
	/// Slot 0 watches the music, slot 1 the effect channel.
	/// </summary>
	GameObject[] stopObject;
	bool[] hasStopObject;

	public float MusicVolume
	{
		get { return musicVolume; }
		set { SetVolume(value, true); }
	}

	public float SoundVolume
	{
		get { return soundVolume; }
		set { SetVolume(value, false); }
	}
	
	void Awake()
	{
		if(!instance)
		{
			instance = this;
			audioSources = new AudioSource[4];
			for(int i = 0; i < 4; ++i)
			{
				audioSources[i] = gameObject.AddComponent<AudioSource>();
				audioSources[i].playOnAwake = false;
			}
			stopObject = new GameObject[2];
			hasStopObject = new bool[2];
			// Music sources get their volume when a clip starts, effect sources right away.
			musicVolume = PMPlayerPrefs.GetFloat("MusicVolume", 0.6f);
			soundVolume = PMPlayerPrefs.GetFloat("SoundVolume", 0.6f);
			audioSources[EFFECT_CHANNEL].volume = soundVolume;
			audioSources[EFFECT_ONE_SHOT].volume = soundVolume;
			// Starting at 1 makes the first music clip play on source 0, since PlaySoundInternal
			// flips the index before using it.
			lastSourceIndex = 1;
			DontDestroyOnLoad(gameObject);
		}
		else
		{
			PMComponent.SafeDestroy(gameObject);
		}

		changedSound = false;
	}
	
	void PlaySoundInternal(AudioClip sound, bool loop = false, bool asEffect = false, GameObject stopobj = null, float volume = 1f)
	{
		if(sound)
		{
			if(asEffect)
			{
				audioSources[EFFECT_CHANNEL].clip = sound;
				audioSources[EFFECT_CHANNEL].loop = loop;
				// Example: volume 0.5 with soundVolume 0.6 plays at 0.3.
				audioSources[EFFECT_CHANNEL].volume = volume * soundVolume;
				audioSources[EFFECT_CHANNEL].Play();
				hasStopObject[1] = stopobj != null;
				stopObject[1] = stopobj;
			}
			else
			{
				// Flips 1 to 0 or 0 to 1, so the new clip takes the other music source and the
				// previous one can keep playing for a crossfade.
				lastSourceIndex = 1 - lastSourceIndex;
				audioSources[lastSourceIndex].clip = sound;
				audioSources[lastSourceIndex].loop = loop;
				audioSources[lastSourceIndex].volume = volume * musicVolume;
				audioSources[lastSourceIndex].Play();
				changedSound = true;
				hasStopObject[0] = stopobj != null;
				stopObject[0] = stopobj;
			}
		}
	}

	IEnumerator PlayDelayedSoundInternal(AudioClip sound, float delay, bool loop = false, bool asEffect = false, GameObject stopobj = null, float volume = 1f)
	{
		yield return new WaitForSeconds(delay);
		PlaySound(sound, loop, asEffect, stopobj, volume);
	}

	public void PlaySound(AudioClip sound, bool loop = false, bool asEffect = false, GameObject stopobj = null, float volume = 1f)
	{
		// Stops the current source before PlaySoundInternal flips to the other one, so a plain
		// music change cuts the old clip instead of fading it.
		if(asEffect)
			audioSources[EFFECT_CHANNEL].Stop();
		else
			audioSources[lastSourceIndex].Stop();

		PlaySoundInternal(sound, loop, asEffect, stopobj, volume);

		// Ends any crossfade so Update stops changing the music volumes.
		if(!asEffect)
			volumeTransition = 0f;
	}

	public void PlayDelayedSound(AudioClip sound, float delay, bool loop = false, bool asEffect = false, GameObject stopobj = null, float volume = 1f)
	{
		StartCoroutine(PlayDelayedSoundInternal(sound, delay, loop, asEffect, stopobj, volume));
	}

	public void PlayOneShot(AudioClip sound, float volume = 1f)
	{
		if(sound)
		{
			audioSources[EFFECT_ONE_SHOT].PlayOneShot(sound, volume);
		}
	}
	
	public bool IsPlaying(int channel = -1)
	{
		// An out-of-range channel, including the default -1, checks only the two music sources.
		if(channel < 0 || channel >= audioSources.Length)
		{
			for(int i = 0; i < 2; ++i)
			{
				if(audioSources[i].isPlaying)
					return true;
			}
		}
		else
		{
			return audioSources[channel].isPlaying;
		}

		return false;
	}

	public void StopSound(int channel = -1)
	{
		if(channel < 0 || channel >= audioSources.Length)
		{
			for(int i = 0; i < 2; ++i)
				audioSources[i].Stop();
			hasStopObject[0] = false;
			volumeTransition = 0f;
		}
		else
		{
			audioSources[channel].Stop();
			// Stopping the effect channel also silences one-shot sounds and drops its stop object;
			// stopping only the one-shot channel leaves watchers and fade alone.
			if (channel == EFFECT_CHANNEL)
			{
				audioSources [EFFECT_ONE_SHOT].Stop ();
				hasStopObject [1] = false;
			} 
			else if (channel != EFFECT_ONE_SHOT)
			{
				hasStopObject [0] = false;
				volumeTransition = 0f;
			}
		}
	}

	public AudioSource GetEffectSource()
	{
		return audioSources[EFFECT_CHANNEL];
	}

	public void Pause()
	{
		for(int i = 0; i < 2; ++i)
		{
			// A paused source keeps its volume, so Resume calls Play on it again; an idle source
			// is set to volume 0, so Resume skips it.
			if(audioSources[i].isPlaying)
				audioSources[i].Pause();
			else
				audioSources[i].volume = 0f;
		}
	}

	public void Resume()
	{
		for(int i = 0; i < 2; ++i)
		{
			if(audioSources[i].volume != 0f && !audioSources[i].isPlaying)
				audioSources[i].Play();
		}
	}

	/// <summary>
	/// Sets the sound or music volume.
	/// </summary>
	/// <param name="volume">Volume (0f - 1f). No change if out of range.</param>
	/// <param name="music">If set to <c>true</c> sets the music volume, otherwise sets sound volume.</param>
	public void SetVolume(float volume, bool music)
	{
		// Only a negative volume is rejected here.
		if(volume < 0f)
			return;
	
		if(music)
		{
			if(volumeTransition <= 0f)
			{
				musicVolume = volume;
				if(audioSources[0].isPlaying)
					audioSources[0].volume = musicVolume;
				if(audioSources[1].isPlaying)
					audioSources[1].volume = musicVolume;
			}
			else
			{
				musicVolume = volume;
				// During a fade only the incoming target changes; Update applies it for the rest
				// of the fade and sets it exactly at the end.
				if(crossVolume2 >= 0f)
					crossVolume2 = musicVolume;
			}
		}
		else
		{
			soundVolume = volume;
			audioSources[EFFECT_CHANNEL].volume = soundVolume;
			audioSources[EFFECT_ONE_SHOT].volume = soundVolume;
		}
	}

	public void PlayCrossfadeSound(AudioClip sound, float delta, bool loop = false, GameObject stopobj = null, float volume = 1f)
	{	
		// A fade already running is cut short by stopping its outgoing source.
		if(volumeTransition > 0f)
			audioSources[1 - lastSourceIndex].Stop();
		if(audioSources[lastSourceIndex].isPlaying)
			crossVolume1 = audioSources[lastSourceIndex].volume;
		else
			crossVolume1 = -1f;
		if(sound)
		{
			PlaySoundInternal(sound, loop, false, stopobj, volume);
			crossVolume2 = audioSources[lastSourceIndex].volume;
		}
		else
		{
			// A null clip still flips the index, so the current music fades out and the other
			// source stays silent.
			lastSourceIndex = 1 - lastSourceIndex;
			crossVolume2 = -1f;
		}
		crossDelta = delta;
		volumeTransition = 1f;
	}

	void Update()
	{
		if(volumeTransition > 0f)
		{
			if(crossVolume1 >= 0f)
				audioSources[1 - lastSourceIndex].volume = volumeTransition * crossVolume1;
			if(crossVolume2 >= 0f)
				audioSources[lastSourceIndex].volume = (1f - volumeTransition) * crossVolume2;
			// Example: a 2 second fade at 60 frames per second lowers volumeTransition by about
			// 0.0083 per frame; halfway, each source is at half its target.
			if(crossDelta > 0.01f)
				volumeTransition -= Time.deltaTime / crossDelta;
			else
				volumeTransition = 0f;
			// The last step can go below zero, so the old source is stopped and the new one is set
			// to its exact target.
			if(volumeTransition <= 0f)
			{
				if(crossVolume1 >= 0f)
					audioSources[1 - lastSourceIndex].Stop();
				if(crossVolume2 >= 0f)
					audioSources[lastSourceIndex].volume = crossVolume2;
			}
		}

		if(hasStopObject[0])
		{
			// Unity's null check also catches a destroyed stop object.
			if(stopObject[0] == null || !stopObject[0].activeInHierarchy)
				StopSound();
		}

		if(hasStopObject[1])
		{
			if(stopObject[1] == null || !stopObject[1].activeInHierarchy)
				StopSound(EFFECT_CHANNEL);
		}
	}
}
