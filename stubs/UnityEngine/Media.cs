// Stand-in for Unity's audio and animation types. No sound is played and no pose is sampled: the
// components keep the values that the code sets, and "playing" lasts a clip's length in simulated time.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum WrapMode { Loop = 2, PingPong = 4 }

	public class AudioClip : Object
	{
		/// <summary>Placeholder clips last one simulated second unless a test sets otherwise.</summary>
		public float length { get; set; } = 1f;
	}

	public class AudioSource : Behaviour
	{
		bool playing, paused;
		float startTime;

		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float volume { get; set; } = 1f;
		public bool playOnAwake { get; set; } = true;
		public AudioClip lastOneShot { get; private set; }
		public int oneShotCount { get; private set; }

		public bool isPlaying
		{
			get { return playing && !paused && (loop || clip == null || Time.time < startTime + clip.length); }
		}

		public void Play() { playing = true; paused = false; startTime = Time.time; }
		public void Stop() { playing = false; paused = false; }
		public void Pause() { paused = true; }
		/// <summary>
		/// The volumeScale argument is ignored and no sound plays. The call only records the clip
		/// and counts the calls, and it does not affect isPlaying. Unity plays the clip once over
		/// the source.
		/// </summary>
		public void PlayOneShot(AudioClip c, float volumeScale) { lastOneShot = c; oneShotCount++; }
	}

	public class AudioListener : Behaviour
	{
	}

	public class AnimationClip : Object
	{
		public float length { get; set; } = 1f;
		public WrapMode wrapMode { get; set; }
		/// <summary>
		/// The body is empty, so nothing is posed. Unity applies the clip's pose at time t to the
		/// given object.
		/// </summary>
		public void SampleAnimation(GameObject go, float t) { }

		/// <summary>Messages sent to the animated object when a playing state passes their time.</summary>
		public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
	}

	public class AnimationEvent
	{
		public string functionName { get; set; }
		public float time { get; set; }
	}

	public class AnimationState
	{
		internal float startTime;
		internal float startAt;
		internal bool timeSet;
		internal float eventsSentUpTo = -1f;
		public string name { get; internal set; }
		public AnimationClip clip { get; internal set; }
		public float speed { get; set; } = 1f;
		public float length { get { return clip.length; } }
		public bool enabled { get; set; }
		public WrapMode wrapMode { get; set; }

		public float time
		{
			get { return enabled ? startAt + (Time.time - startTime) * speed : startAt; }
			set { startAt = value; startTime = Time.time; timeSet = true; }
		}

		internal bool Running
		{
			get
			{
				if (!enabled)
					return false;
				if (wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || clip.wrapMode == WrapMode.Loop)
					return true;
				float t = time;
				return speed >= 0f ? t < length : t > 0f;
			}
		}
	}

	public class Animation : Behaviour
	{
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		AnimationClip defaultClip;

		public bool playAutomatically { get; set; } = true;
		public WrapMode wrapMode { get; set; }

		public AnimationClip clip
		{
			get { return defaultClip ?? (defaultClip = new AnimationClip { name = gameObject != null ? gameObject.name : "clip" }); }
			set { defaultClip = value; }
		}

		/// <summary>A state per clip name, made on first use with a one-second clip.</summary>
		public AnimationState this[string clipName]
		{
			get
			{
				AnimationState s;
				if (!states.TryGetValue(clipName, out s))
				{
					var c = defaultClip != null && defaultClip.name == clipName ? defaultClip : new AnimationClip { name = clipName };
					states[clipName] = s = new AnimationState { name = clipName, clip = c, wrapMode = wrapMode };
				}
				return s;
			}
		}
		public bool Play() { return Play(clip.name); }

		/// <summary>
		/// Any name gets a state through the indexer, so Play always finds something to play and
		/// always returns true. Unity returns false when the Animation has no clip of that name.
		/// </summary>
		public bool Play(string animation)
		{
			var s = this[animation];
			foreach (var other in states.Values)
				if (other != s)
					other.enabled = false;
			// A time set before Play is where it starts; otherwise Unity plays from the start.
			if (!s.timeSet)
				s.startAt = 0f;
			s.timeSet = false;
			s.enabled = true;
			s.startTime = Time.time;
			s.eventsSentUpTo = s.startAt - 0.0001f;
			if (s.clip.events.Length > 0)
				withEvents.Add(this);
			return true;
		}

		static readonly HashSet<Animation> withEvents = new HashSet<Animation>();

		/// <summary>An enabled Animation plays its default clip if it plays automatically.</summary>
		internal override void Message(string method)
		{
			if (method == "OnEnable" && playAutomatically && defaultClip != null)
				Play();
		}

		/// <summary>Each frame: the clip events that playing states have passed since the last frame.</summary>
		internal static void SendEvents()
		{
			foreach (var a in withEvents.ToList())
			{
				if (a.destroyed)
				{
					withEvents.Remove(a);
					continue;
				}
				if (!a.isActiveAndEnabled)
					continue;
				foreach (var s in a.states.Values.Where(s => s.enabled).ToList())
				{
					float from = s.eventsSentUpTo, to = Math.Min(s.time, s.length);
					s.eventsSentUpTo = to;
					foreach (var e in s.clip.events.Where(e => e.time > from && e.time <= to))
						a.SendMessage(e.functionName, SendMessageOptions.DontRequireReceiver);
				}
			}
		}

		internal static void ResetEvents() { withEvents.Clear(); }

		public void Stop()
		{
			foreach (var s in states.Values)
				Stop(s.name);
		}

		public void Stop(string animation) { var s = this[animation]; s.startAt = 0f; s.timeSet = false; s.enabled = false; }
		public void Rewind() { foreach (var s in states.Values) s.time = 0f; }

		public bool isPlaying
		{
			get
			{
				foreach (var s in states.Values)
					if (s.Running)
						return true;
				return false;
			}
		}
	}

	public struct AnimatorStateInfo
	{
		public float length { get; internal set; }
		public float normalizedTime { get; internal set; }
	}

	/// <summary>Animator states are names; each lasts one simulated second.</summary>
	public class Animator : Behaviour
	{
		readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
		float stateStart;

		public float speed { get; set; } = 1f;
		public string currentState { get; private set; }
		public float stateLength { get; set; } = 1f;

		public static int StringToHash(string n)
		{
			unchecked
			{
				int h = 23;
				foreach (var ch in n ?? "")
					h = h * 31 + ch;
				return h;
			}
		}

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			currentState = stateName;
			Play(StringToHash(stateName), layer, normalizedTime);
		}

		/// <summary>
		/// The hash and layer are ignored; this overload only restarts the timing. It does not
		/// change currentState, so only the string overload records which state is playing. Unity
		/// switches to the state that the hash identifies.
		/// </summary>
		public void Play(int hash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			stateStart = Time.time - (float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime * stateLength);
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
		{
			return new AnimatorStateInfo { length = stateLength, normalizedTime = stateLength > 0f ? (Time.time - stateStart) * speed / stateLength : 0f };
		}

		public void SetBool(string n, bool v) { parameters[StringToHash(n)] = v; }
		public void SetBool(int id, bool v) { parameters[id] = v; }
		public bool GetBool(string n) { return GetBool(StringToHash(n)); }
		public bool GetBool(int id) { object v; return parameters.TryGetValue(id, out v) && v is bool && (bool)v; }
	}
}
