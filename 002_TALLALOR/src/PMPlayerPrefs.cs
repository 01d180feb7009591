/*
 * Every pref call goes through the Prefs property, which picks a backend on first use and keeps
 * it, so callers never choose one and the platform is checked only once. The public static methods
 * are thin wrappers that forward their arguments unchanged to that backend.
 */
using UnityEngine;

/// <summary>
/// The prefs that the code reads and writes: the page's local storage (PMPlayerPrefsWebGL) in a
/// WebGL player, Unity's PlayerPrefs everywhere else.
/// </summary>
public static class PMPlayerPrefs
{
	public interface IPlayerPrefs
	{
		void SetInt(string key, int value);
		void SetFloat(string key, float value);
		void SetString(string key, string value);
		float GetFloat(string key, float defaultValue);
		string GetString(string key, string defaultValue);
		bool HasKey(string key);
		void DeleteKey(string key);
		void Save();
	}

	/// <summary>
	/// Adapter that forwards each call straight to Unity's PlayerPrefs with the same key and value.
	/// </summary>
	class UnityPrefs : IPlayerPrefs
	{
		public void SetInt(string key, int value) { PlayerPrefs.SetInt(key, value); }
		public void SetFloat(string key, float value) { PlayerPrefs.SetFloat(key, value); }
		public void SetString(string key, string value) { PlayerPrefs.SetString(key, value); }
		public float GetFloat(string key, float defaultValue) { return PlayerPrefs.GetFloat(key, defaultValue); }
		public string GetString(string key, string defaultValue) { return PlayerPrefs.GetString(key, defaultValue); }
		public bool HasKey(string key) { return PlayerPrefs.HasKey(key); }
		public void DeleteKey(string key) { PlayerPrefs.DeleteKey(key); }
		public void Save() { PlayerPrefs.Save(); }
	}

	/// <summary>
	/// Null until Prefs is first read; from then on the same static instance serves every call.
	/// </summary>
	static IPlayerPrefs backend;

	static IPlayerPrefs Prefs
	{
		get
		{
			// The cast on one branch gives the conditional operator a common type, since the two
			// classes share only the interface.
			if (backend == null)
				backend = Application.platform == RuntimePlatform.WebGLPlayer ? (IPlayerPrefs)new PMPlayerPrefsWebGL() : new UnityPrefs();
			return backend;
		}
	}

	public static void SetInt(string key, int value) { Prefs.SetInt(key, value); }
	public static void SetFloat(string key, float value) { Prefs.SetFloat(key, value); }
	public static void SetString(string key, string value) { Prefs.SetString(key, value); }
	/// <summary>
	/// A missing key yields 0f or the empty string unless the caller passes another default.
	/// </summary>
	public static float GetFloat(string key, float defaultValue = 0f) { return Prefs.GetFloat(key, defaultValue); }
	public static string GetString(string key, string defaultValue = "") { return Prefs.GetString(key, defaultValue); }
	public static bool HasKey(string key) { return Prefs.HasKey(key); }
	public static void DeleteKey(string key) { Prefs.DeleteKey(key); }
	public static void Save() { Prefs.Save(); }
}
