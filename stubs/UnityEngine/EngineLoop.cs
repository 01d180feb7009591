// The Unity stand-in's frame loop, its own API for the host and the tests: Frame(), RunFrames(n),
// RunUntil(condition, maxFrames), Post(action) from other threads, Reset(). Each frame advances the
// simulated Time by a fixed step and runs, in Unity's order: queued callbacks, Start, FixedUpdate,
// trigger contacts, Update, coroutines, animation events, LateUpdate, end-of-frame coroutines,
// deferred destroys, a pending scene load.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public class AsyncOperation : YieldInstruction
	{
		internal bool done;
		public bool isDone { get { return done; } }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal string methodName;
		internal bool done;
		internal object waitingFor;
		internal float resumeTime;
		internal int yieldFrame;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			this.owner = owner;
			this.methodName = methodName;
			stack.Push(routine);
		}

		internal bool Holds(IEnumerator routine) { return stack.Contains(routine); }

		internal void Stop()
		{
			done = true;
			owner.coroutines.Remove(this);
		}

		/// <summary>Runs the routine (and the routines it yields) up to its next wait.</summary>
		internal void Step()
		{
			while (!done)
			{
				var top = stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Stop();
					return;
				}
				if (done)
					return;
				if (!moved)
				{
					stack.Pop();
					if (stack.Count == 0)
					{
						Stop();
						return;
					}
					continue;
				}
				var current = top.Current;
				var nested = current as IEnumerator;
				if (nested != null)
				{
					stack.Push(nested);
					continue;
				}
				waitingFor = current;
				yieldFrame = Time.frameCount;
				var wait = current as WaitForSeconds;
				if (wait != null)
					resumeTime = Time.time + wait.seconds;
				return;
			}
		}

		internal bool Ready(EngineLoop.Phase phase)
		{
			var w = waitingFor;
			if (w is WaitForFixedUpdate)
				return phase == EngineLoop.Phase.Fixed;
			if (w is WaitForEndOfFrame)
				return phase == EngineLoop.Phase.EndOfFrame;
			if (phase != EngineLoop.Phase.Update)
				return false;
			if (w is WaitForSeconds)
				return Time.time >= resumeTime - 1e-5f;
			if (w is Coroutine)
				return ((Coroutine)w).done;
			if (w is AsyncOperation)
				return ((AsyncOperation)w).isDone;
			if (w is WWW)
				return ((WWW)w).isDone;
			return Time.frameCount > yieldFrame;
		}
	}

	public static class EngineLoop
	{
		internal enum Phase { Fixed, Update, EndOfFrame }

		static readonly List<Coroutine> running = new List<Coroutine>();
		static readonly List<Behaviour> toStart = new List<Behaviour>();
		static readonly List<Object> toDestroy = new List<Object>();
		static readonly List<KeyValuePair<float, Object>> timedDestroys = new List<KeyValuePair<float, Object>>();
		static readonly Queue<Action> posted = new Queue<Action>();

		/// <summary>Simulated seconds added to Time.time by each frame.</summary>
		public static float FrameStep = 0.02f;

		/// <summary>Queues an action from any thread; it runs on the loop at the start of the next frame.</summary>
		public static void Post(Action action)
		{
			lock (posted)
				posted.Enqueue(action);
		}

		internal static void QueueStart(Behaviour b)
		{
			if (b is MonoBehaviour && !b.started && !toStart.Contains(b))
				toStart.Add(b);
		}

		internal static void StartCoroutine(Coroutine co)
		{
			running.Add(co);
			co.Step();
		}

		internal static void QueueDestroy(Object o)
		{
			if (!toDestroy.Contains(o))
				toDestroy.Add(o);
		}

		internal static void DestroyLater(Object o, float t)
		{
			timedDestroys.Add(new KeyValuePair<float, Object>(Time.time + t, o));
		}

		public static void Frame()
		{
			Time.Advance(FrameStep);
			while (true)
			{
				Action a;
				lock (posted)
				{
					if (posted.Count == 0)
						break;
					a = posted.Dequeue();
				}
				Guard(a);
			}
			RunStarts();
			ForEachBehaviour("FixedUpdate");
			TriggerContacts.Step();
			RunCoroutines(Phase.Fixed);
			ForEachBehaviour("Update");
			RunCoroutines(Phase.Update);
			Animation.SendEvents();
			RunStarts();
			ForEachBehaviour("LateUpdate");
			RunCoroutines(Phase.EndOfFrame);
			foreach (var pair in timedDestroys.Where(p => p.Key <= Time.time).ToList())
			{
				timedDestroys.Remove(pair);
				QueueDestroy(pair.Value);
			}
			RunDestroys();
			SceneManagement.SceneManager.RunPendingLoad();
			// Objects that a new scene destroyed in their Awake are gone before its first Update.
			RunDestroys();
		}

		static void RunDestroys()
		{
			while (toDestroy.Count > 0)
			{
				var batch = toDestroy.ToList();
				toDestroy.Clear();
				foreach (var o in batch)
					Guard(() => o.DestroyNow());
			}
		}

		public static void RunFrames(int n)
		{
			for (int i = 0; i < n; i++)
				FrameAndReplies();
		}

		/// <summary>Runs frames until the condition holds; false if maxFrames ran out first.</summary>
		public static bool RunUntil(Func<bool> condition, int maxFrames = 3000)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (condition())
					return true;
				FrameAndReplies();
			}
			return condition();
		}

		/// <summary>A frame, then the requests in flight get their time (up to 10 s), so their replies
		/// are handled on the next frame whatever the machine's load, and a run repeats.</summary>
		static void FrameAndReplies()
		{
			Frame();
			var waited = System.Diagnostics.Stopwatch.StartNew();
			while ((WWW.InFlight > 0 || pendingWork()) && waited.ElapsedMilliseconds < 10000)
				System.Threading.Thread.Sleep(1);
		}

		/// <summary>Set by stand-ins with work on other threads (requests in flight), so RunUntil yields real time.</summary>
		public static Func<bool> pendingWork = () => false;

		/// <summary>Forgets everything: objects (kept ones too), coroutines, queues, time, scenes.</summary>
		public static void Reset()
		{
			GameObject.DestroyAll();
			running.Clear();
			toStart.Clear();
			toDestroy.Clear();
			timedDestroys.Clear();
			Animation.ResetEvents();
			TriggerContacts.Reset();
			lock (posted)
				posted.Clear();
			Time.Reset();
			SceneManagement.SceneManager.Reset();
			Resources.ClearCache();
		}

		static void Guard(Action a)
		{
			try
			{
				a();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		static void RunStarts()
		{
			while (toStart.Count > 0)
			{
				var batch = toStart.ToList();
				toStart.Clear();
				foreach (var b in batch.OfType<MonoBehaviour>())
				{
					if (b.destroyed)
						continue;
					if (!b.enabled || !b.gameObject.activeInHierarchy)
						continue;
					b.CallStart();
				}
			}
		}

		static void ForEachBehaviour(string method)
		{
			foreach (var go in GameObject.LiveObjects())
			{
				if (!go.activeInHierarchy)
					continue;
				foreach (var c in go.components.ToArray())
				{
					var mb = c as MonoBehaviour;
					if (mb != null && mb.started && mb.HasMessage(method))
						mb.CallUpdate(method);
				}
			}
		}

		static void RunCoroutines(Phase phase)
		{
			running.RemoveAll(c => c.done);
			foreach (var co in running.ToList())
			{
				if (!co.done && co.Ready(phase))
					co.Step();
			}
		}
	}

	public static class Time
	{
		static float now, delta = 0.02f;
		static int frames;

		public static float time { get { return now; } }
		public static float unscaledTime { get { return now; } }
		public static float timeSinceLevelLoad { get { return now - levelLoadTime; } }
		public static float deltaTime { get { return delta * timeScale; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get { return frames; } }
		internal static float levelLoadTime;

		internal static void Advance(float step)
		{
			delta = step;
			now += step;
			frames++;
		}

		internal static void Reset()
		{
			now = 0f;
			frames = 0;
			levelLoadTime = 0f;
		}
	}
}
