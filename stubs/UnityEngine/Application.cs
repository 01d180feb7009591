// Stand-in for Unity's Application, Screen, Input, Debug, PlayerPrefs (kept in a file under
// Application.persistentDataPath) and the script attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
	public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }
	public enum RuntimePlatform { LinuxPlayer = 13, WebGLPlayer = 17 }
	public enum KeyCode { Escape = 27 }

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
	}

	public static class Application
	{
		static string persistentPath;

		public static string productName { get; set; } = "TALLALOR";
		public static string version { get; set; } = "1.0";
		/// <summary>
		/// Always false here; Unity's isEditor is true when the code runs inside the editor.
		/// </summary>
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static int targetFrameRate { get; set; } = -1;
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static string loadedLevelName { get { return SceneManagement.SceneManager.GetActiveScene().name; } }

		/// <summary>The folder of PlayerPrefs and other saved state; the host or a test sets it
		/// (default: the UNITY_PERSISTENT_DATA_PATH variable, else "PersistentData" beside the program).</summary>
		public static string persistentDataPath
		{
			get
			{
				if (persistentPath == null)
					persistentPath = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH") ?? Path.Combine(AppContext.BaseDirectory, "PersistentData");
				return persistentPath;
			}
			// Unity's persistentDataPath has no setter. Here setting it also drops the cached
			// prefs, so they are read again from the new folder on next use.
			set
			{
				persistentPath = value;
				PlayerPrefs.Reload();
			}
		}

		/// <summary>JavaScript that the code asks the page to run; the host answers through this handler (none: ignored).</summary>
		public static Action<string> externalEvalHandler;

		public static void ExternalEval(string script)
		{
			if (externalEvalHandler != null)
				externalEvalHandler(script);
		}

		public static bool CanStreamedLevelBeLoaded(string levelName) { return SceneManagement.SceneManager.IsRegistered(levelName); }
		/// <summary>
		/// Only logs the address (and only when Debug.verbose is on); Unity opens it in the
		/// browser.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

		public static bool quitRequested;
		/// <summary>
		/// Only raises quitRequested for the host to read; Unity's Quit closes the player.
		/// </summary>
		public static void Quit() { quitRequested = true; }
	}

	public static class Screen
	{
		/// <summary>
		/// Settable here with fixed defaults; in Unity, width and height are read-only and give the
		/// real screen size.
		/// </summary>
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static int sleepTimeout { get; set; }
	}

	/// <summary>Keys held down are set by the host (none by default).</summary>
	public static class Input
	{
		public static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
		public static bool GetKey(KeyCode key) { return keysHeld.Contains(key); }
	}

	public static class Debug
	{
		/// <summary>When false, Log and LogWarning print nothing (errors always print).</summary>
		public static bool verbose = Environment.GetEnvironmentVariable("UNITY_QUIET") == null;
		public static bool isDebugBuild { get; set; } = true;

		public static void Log(object message) { if (verbose) Console.WriteLine(message); }
		public static void LogWarning(object message) { if (verbose) Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }

		public static void LogException(Exception e)
		{
			Console.Error.WriteLine("Exception: " + e);
		}
	}

	/// <summary>Prefs in a JSON file under Application.persistentDataPath, written on each change.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, object> Values
		{
			get
			{
				if (values == null)
				{
					values = new Dictionary<string, object>();
					if (File.Exists(FilePath))
					{
						var stored = JsonConvert.DeserializeObject<Dictionary<string, string[]>>(File.ReadAllText(FilePath));
						foreach (var pair in stored)
						{
							var kind = pair.Value[0];
							var text = pair.Value[1];
							values[pair.Key] = kind == "i" ? (object)int.Parse(text) : kind == "f" ? (object)float.Parse(text, System.Globalization.CultureInfo.InvariantCulture) : text;
						}
					}
				}
				return values;
			}
		}

		internal static void Reload() { values = null; }

		public static void Save()
		{
			var stored = Values.ToDictionary(p => p.Key, p => new[] {
				p.Value is int ? "i" : p.Value is float ? "f" : "s",
				p.Value is float ? ((float)p.Value).ToString("R", System.Globalization.CultureInfo.InvariantCulture) : p.Value.ToString() });
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(stored));
		}

		static void Set(string key, object value)
		{
			Values[key] = value;
			// Every change rewrites the whole file at once, unlike Unity, which writes prefs to
			// disk only on Save or when the application quits.
			Save();
		}

		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value ?? ""); }

		public static float GetFloat(string key, float defaultValue = 0f) { object v; return Values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { object v; return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }

		public static void DeleteKey(string key)
		{
			if (Values.Remove(key))
				Save();
		}
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}
}

namespace UnityEngine
{
	/// <summary>The device: its id is made once and kept in a file under Application.persistentDataPath.</summary>
	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier
		{
			get
			{
				var file = Path.Combine(Application.persistentDataPath, "device-id");
				if (!File.Exists(file))
				{
					Directory.CreateDirectory(Application.persistentDataPath);
					File.WriteAllText(file, Guid.NewGuid().ToString("N"));
				}
				return File.ReadAllText(file).Trim();
			}
		}
	}
}
