// Stand-in for iTween's iTweenEvent: Play and Stop record whether the tween runs (nothing moves); enabling it plays it when playAutomatically is set.
using UnityEngine;

public class iTweenEvent : MonoBehaviour
{
	public string tweenName = "";
	public bool playAutomatically = true;
	[SerializeField] bool playing;

	/// <summary>Whether the tween was played and not stopped since.</summary>
	public bool isPlaying
	{
		get { return playing; }
	}

	void OnEnable()
	{
		if (playAutomatically)
			Play();
	}

	public void Play()
	{
		playing = true;
	}

	public void Stop()
	{
		playing = false;
	}
}
