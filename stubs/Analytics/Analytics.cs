// Stand-in for the analytics plug-in's Analytics component: sends nothing.
using UnityEngine;

public class Analytics : MonoBehaviour
{
	static Analytics instance;

	public string appVersion = Application.version;

	/// <summary>The live Analytics component, if the scene has one.</summary>
	public static Analytics Instance
	{
		get { return instance; }
	}

	public static void setPlayerPref_disableAnalyticsByUserOptOut(bool disable)
	{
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
	}
}
