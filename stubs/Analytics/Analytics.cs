// Stand-in for the analytics plug-in's Analytics component: records the event hits the code sends and sends nothing.
using System.Collections.Generic;
using UnityEngine;

public class Analytics : MonoBehaviour
{
	static Analytics instance;
	static bool optedOut;

	public string appVersion = Application.version;

	/// <summary>The hits sent, as (action, category), oldest first.</summary>
	public List<KeyValuePair<string, string>> sentEvents = new List<KeyValuePair<string, string>>();

	/// <summary>The live Analytics component, if the scene has one.</summary>
	public static Analytics Instance
	{
		get { return instance; }
	}

	/// <summary>The last value given to setPlayerPref_disableAnalyticsByUserOptOut.</summary>
	public static bool disabledByUserOptOut
	{
		get { return optedOut; }
	}

	public static void setPlayerPref_disableAnalyticsByUserOptOut(bool disable)
	{
		optedOut = disable;
	}

	void Awake()
	{
		if (instance == null)
			instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	public void SendEventHit(string action, string category)
	{
		sentEvents.Add(new KeyValuePair<string, string>(action, category));
	}
}
