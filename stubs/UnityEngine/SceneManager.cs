// Stand-in for Unity's UnityEngine.SceneManagement. A scene is a builder that the host registers by
// name (SceneManager.Register); LoadScene runs at the end of the frame: a single load destroys every
// object not kept with DontDestroyOnLoad, then builds the scene; LoadSceneAsync completes on a later
// frame and is null for a scene that is not registered (not in the build).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		public string name { get; internal set; }
	}

	public static class SceneManager
	{
		static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
		static readonly List<KeyValuePair<string, AsyncOperation>> pending = new List<KeyValuePair<string, AsyncOperation>>();
		static readonly List<LoadSceneMode> pendingModes = new List<LoadSceneMode>();
		static Scene active;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		/// <summary>The host's part: registers the builder that creates a scene's objects.</summary>
		public static void Register(string sceneName, Action build)
		{
			builders[sceneName] = build;
		}

		public static bool IsRegistered(string sceneName) { return sceneName != null && builders.ContainsKey(sceneName); }

		public static Scene GetActiveScene() { return active; }

		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			if (!IsRegistered(sceneName))
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
				return;
			}
			pending.Add(new KeyValuePair<string, AsyncOperation>(sceneName, new AsyncOperation()));
			pendingModes.Add(mode);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			if (!IsRegistered(sceneName))
				return null;
			var op = new AsyncOperation();
			pending.Add(new KeyValuePair<string, AsyncOperation>(sceneName, op));
			pendingModes.Add(mode);
			return op;
		}

		/// <summary>Called by the frame loop at the end of a frame.</summary>
		internal static void RunPendingLoad()
		{
			while (pending.Count > 0)
			{
				var load = pending[0];
				var mode = pendingModes[0];
				pending.RemoveAt(0);
				pendingModes.RemoveAt(0);
				if (mode == LoadSceneMode.Single)
				{
					GameObject.DestroyScene();
					active = new Scene { name = load.Key };
					Time.levelLoadTime = Time.time;
				}
				try
				{
					builders[load.Key]();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
				load.Value.done = true;
				if (sceneLoaded != null)
					sceneLoaded(new Scene { name = load.Key }, mode);
			}
		}

		internal static void Reset()
		{
			pending.Clear();
			pendingModes.Clear();
			active = new Scene();
			sceneLoaded = null;
		}
	}
}
