using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Asset bundles that the server lists: descriptors are registered by key (a bundle key or a game's
/// scene name), downloaded on request with their progress, handed out and released. A bundle kept
/// as cached remembers its version in the prefs, so it is not fetched again.
/// </summary>
public static class PMBundleLoader
{
	/// <summary>
	/// A bundle as the server describes it: where to fetch it and which version it is.
	/// </summary>
	public class BundleData
	{
		public string url;
		public string version;
	}

	class Entry
	{
		public BundleData data;
		public bool cache;
		public WWW download;
		public bool finished;
		public AssetBundle bundle;
		public List<Action<AssetBundle>> callbacks = new List<Action<AssetBundle>>();
	}

	static Dictionary<string, Entry> entries = new Dictionary<string, Entry>();

	static string PrefsKey(string key)
	{
		return "bundle-" + key;
	}

	/// <summary>
	/// Registers the descriptors; download starts each one at once, cache keeps it across runs.
	/// A changed version drops what was loaded before.
	/// </summary>
	public static void Update(Dictionary<string, BundleData> bundles, bool download, bool cache)
	{
		if (bundles == null)
			return;

		foreach (var kv in bundles)
		{
			Entry entry;
			if (!entries.TryGetValue(kv.Key, out entry) || entry.data == null || entry.data.version != kv.Value.version || entry.data.url != kv.Value.url)
			{
				ReleaseBundle(kv.Key);
				entries[kv.Key] = entry = new Entry();
			}
			entry.data = kv.Value;
			entry.cache = cache;

			if (download)
				GetBundle(kv.Key);
		}
	}

	public static void GetBundle(string key, Action<AssetBundle> onLoaded = null)
	{
		Entry entry;
		if (!entries.TryGetValue(key, out entry) || entry.data == null)
		{
			Debug.LogError("No bundle registered for " + key);
			if (onLoaded != null)
				onLoaded(null);
			return;
		}

		if (entry.finished)
		{
			if (onLoaded != null)
				onLoaded(entry.bundle);
			return;
		}

		if (onLoaded != null)
			entry.callbacks.Add(onLoaded);

		if (entry.download == null)
			PMStaticCoroutineInstance.Instance.StartCoroutine(Download(key, entry));
	}

	static IEnumerator Download(string key, Entry entry)
	{
		entry.download = new WWW(entry.data.url);
		yield return entry.download;

		if (string.IsNullOrEmpty(entry.download.error))
		{
			entry.bundle = new AssetBundle();
			entry.bundle.name = key;
			entry.bundle.resourceFolder = entry.download.text.Trim();

			if (entry.cache)
			{
				PMPlayerPrefs.SetString(PrefsKey(key), entry.data.version ?? string.Empty);
				PMPlayerPrefs.Save();
			}
		}
		else
		{
			Debug.LogError("Bundle " + key + " failed: " + entry.download.error);
		}

		entry.finished = true;

		foreach (var callback in entry.callbacks)
			callback(entry.bundle);
		entry.callbacks.Clear();
	}

	/// <summary>
	/// True once the download has ended, whether or not it succeeded.
	/// </summary>
	public static bool IsAvailable(string key)
	{
		Entry entry;
		return entries.TryGetValue(key, out entry) && entry.finished;
	}

	/// <summary>
	/// The loaded bundle, or null when it failed or is not loaded.
	/// </summary>
	public static AssetBundle GetBundleData(string key)
	{
		Entry entry;
		return entries.TryGetValue(key, out entry) && entry.finished ? entry.bundle : null;
	}

	public static void ReleaseBundle(string key)
	{
		Entry entry;
		if (!entries.TryGetValue(key, out entry))
			return;

		if (entry.bundle != null)
			entry.bundle.Unload(false);

		entry.bundle = null;
		entry.download = null;
		entry.finished = false;
	}

	public static bool IsCached(string key)
	{
		Entry entry;
		if (!entries.TryGetValue(key, out entry) || entry.data == null)
			return false;

		return (entry.finished && entry.bundle != null) ||
			(PMPlayerPrefs.HasKey(PrefsKey(key)) && PMPlayerPrefs.GetString(PrefsKey(key)) == (entry.data.version ?? string.Empty));
	}

	public static bool IsDownloading(string key)
	{
		Entry entry;
		return entries.TryGetValue(key, out entry) && entry.download != null && !entry.finished;
	}

	public static float LoadingProgress(string key)
	{
		Entry entry;
		if (!entries.TryGetValue(key, out entry) || entry.download == null)
			return 0f;
		return entry.finished ? 1f : entry.download.progress;
	}
}
