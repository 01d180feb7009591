// Stand-in for Unity's audio and animation types. No sound is played and no pose is sampled: the
// components keep the values that the code sets, and "playing" lasts a clip's length in simulated time.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8 }
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

	public class AudioClip : Object
	{
		/// <summary>Placeholder clips last one simulated second unless a test sets otherwise.</summary>
		public float length { get; set; } = 1f;
		public int samples { get { return (int)(length * frequency); } }
		public int frequency { get; set; } = 44100;
		public int channels { get; set; } = 2;
	}

	public class AudioSource : Behaviour
	{
		bool playing, paused;
		float startTime;

		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public int priority { get; set; } = 128;
		public AudioClip lastOneShot { get; private set; }
		public int oneShotCount { get; private set; }

		public bool isPlaying
		{
			get { return playing && !paused && (loop || clip == null || Time.time < startTime + clip.length); }
		}

		public float time
		{
			get { return playing ? Time.time - startTime : 0f; }
			set { startTime = Time.time - value; }
		}

		public void Play() { playing = true; paused = false; startTime = Time.time; }
		public void Play(ulong delay) { Play(); }
		public void PlayDelayed(float delay) { Play(); }
		public void Stop() { playing = false; paused = false; }
		public void Pause() { paused = true; }
		public void UnPause() { paused = false; }
		public void PlayOneShot(AudioClip c) { PlayOneShot(c, 1f); }
		public void PlayOneShot(AudioClip c, float volumeScale) { lastOneShot = c; oneShotCount++; }
		public static void PlayClipAtPoint(AudioClip c, Vector3 position, float volume = 1f) { }
	}

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}

	public class AnimationClip : Object
	{
		public float length { get; set; } = 1f;
		public WrapMode wrapMode { get; set; }
		public bool legacy { get; set; } = true;
		public float frameRate { get; set; } = 30f;

		/// <summary>Records the sampled time (no pose is applied).</summary>
		public float lastSampledTime { get; private set; }
		public void SampleAnimation(GameObject go, float t) { lastSampledTime = t; }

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
		public float weight { get; set; } = 1f;
		public bool enabled { get; set; }
		public WrapMode wrapMode { get; set; }
		public int layer { get; set; }

		public float time
		{
			get { return enabled ? startAt + (Time.time - startTime) * speed : startAt; }
			set { startAt = value; startTime = Time.time; timeSet = true; }
		}

		public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }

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

	public class Animation : Behaviour, System.Collections.IEnumerable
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

		public void AddClip(AnimationClip c, string newName) { states[newName] = new AnimationState { name = newName, clip = c }; }
		public bool Play() { return Play(clip.name); }
		public bool Play(PlayMode mode) { return Play(); }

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
			lastPlayed = animation;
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

		public bool Play(string animation, PlayMode mode) { return Play(animation); }
		public void CrossFade(string animation, float fadeLength = 0.3f) { Play(animation); }
		public string lastPlayed { get; private set; }

		public void Stop()
		{
			foreach (var s in states.Values)
				Stop(s.name);
		}

		public void Stop(string animation) { var s = this[animation]; s.startAt = 0f; s.timeSet = false; s.enabled = false; }
		public void Rewind() { foreach (var s in states.Values) s.time = 0f; }
		public void Rewind(string animation) { this[animation].time = 0f; }
		public void Sample() { }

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

		public bool IsPlaying(string animation) { AnimationState s; return states.TryGetValue(animation, out s) && s.Running; }
		public System.Collections.IEnumerator GetEnumerator() { return states.Values.GetEnumerator(); }
	}

	public struct AnimatorStateInfo
	{
		internal int hash;
		public float length { get; internal set; }
		public float normalizedTime { get; internal set; }
		public int shortNameHash { get { return hash; } }
		public int fullPathHash { get { return hash; } }
		public int nameHash { get { return hash; } }
		public bool IsName(string n) { return Animator.StringToHash(n) == hash; }
		public bool loop { get; internal set; }
	}

	/// <summary>Animator states are names; each lasts one simulated second.</summary>
	public class Animator : Behaviour
	{
		readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
		int stateHash;
		float stateStart;

		public float speed { get; set; } = 1f;
		public string currentState { get; private set; }
		public float stateLength { get; set; } = 1f;
		public bool applyRootMotion { get; set; }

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

		public void Play(int hash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			stateHash = hash;
			stateStart = Time.time - (float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime * stateLength);
		}

		public void CrossFade(string stateName, float duration, int layer = -1) { Play(stateName, layer); }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
		{
			return new AnimatorStateInfo { hash = stateHash, length = stateLength, normalizedTime = stateLength > 0f ? (Time.time - stateStart) * speed / stateLength : 0f };
		}

		public void SetBool(string n, bool v) { parameters[StringToHash(n)] = v; }
		public void SetBool(int id, bool v) { parameters[id] = v; }
		public bool GetBool(string n) { return GetBool(StringToHash(n)); }
		public bool GetBool(int id) { object v; return parameters.TryGetValue(id, out v) && v is bool && (bool)v; }
		public void SetTrigger(string n) { parameters[StringToHash(n)] = true; }
		public void SetTrigger(int id) { parameters[id] = true; }
		public void ResetTrigger(string n) { parameters.Remove(StringToHash(n)); }
		public void SetInteger(string n, int v) { parameters[StringToHash(n)] = v; }
		public void SetInteger(int id, int v) { parameters[id] = v; }
		public int GetInteger(string n) { object v; return parameters.TryGetValue(StringToHash(n), out v) && v is int ? (int)v : 0; }
		public void SetFloat(string n, float v) { parameters[StringToHash(n)] = v; }
		public void SetFloat(int id, float v) { parameters[id] = v; }
		public float GetFloat(string n) { object v; return parameters.TryGetValue(StringToHash(n), out v) && v is float ? (float)v : 0f; }
		public void Rebind() { }
		public void Update(float deltaTime) { }
	}

	public class ParticleSystem : Component
	{
		bool playing;
		public bool isPlaying { get { return playing; } }
		public bool isStopped { get { return !playing; } }
		public bool loop { get; set; } = true;
		public bool playOnAwake { get; set; } = true;
		public float duration { get; set; } = 5f;
		public float startDelay { get; set; }
		public float startLifetime { get; set; } = 5f;
		public float startSpeed { get; set; } = 5f;
		public float startSize { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public float emissionRate { get; set; } = 10f;
		public bool enableEmission { get; set; } = true;
		public int particleCount { get; private set; }
		public void Play() { playing = true; }
		public void Play(bool withChildren) { Play(); }
		public void Stop() { playing = false; }
		public void Stop(bool withChildren) { Stop(); }
		public void Pause() { playing = false; }
		public void Clear() { particleCount = 0; }
		public void Clear(bool withChildren) { Clear(); }
		public void Emit(int count) { particleCount += count; }
		public void Simulate(float t) { }
	}
}
