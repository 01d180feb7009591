/*
 * Shows a reminder pop-in next to the platinum room button and records how long ago the room was
 * last seen. Start runs ShowPopIn, which waits until eight hours have passed since the stored view
 * time and no blocking component is on screen. It then instantiates the inSrc prefab under this
 * object. FixedUpdate starts StoreLastView once the room becomes active, and that coroutine keeps
 * the stored time current. A click forwards to the button and swaps the pop-in for the outSrc
 * prefab.
 */
using System;
using System.Collections;
using UnityEngine;

public class PlatinumRoomReminder : MonoBehaviour
{
	public GameObject inSrc;

	public GameObject outSrc;

	public GameObject platinumRoomButton;

	public GameObject platinumRoom;

	private GameObject content;

	private bool startedRecording;

	/// <summary>
	/// PlayerPrefs key holding the last time the platinum room was active, stored as the text of
	/// DateTime.Now.
	/// </summary>
	private static string LAST_VIEW_KEY = "LAST_PLATINUM_VIEW";

	/// <summary>
	/// Other code can clear this flag; ShowPopIn then holds the reminder back until it is set
	/// again.
	/// </summary>
	public static bool canShow = true;

	private void Start()
	{
		if (!platinumRoomButton)
		{
			return;
		}
		StartCoroutine(ShowPopIn());
	}

	private IEnumerator ShowPopIn()
	{
		yield return new WaitForSeconds(2f);
		if (PMPlayerPrefs.HasKey(LAST_VIEW_KEY))
		{
			DateTime lastView = DateTime.Parse(PMPlayerPrefs.GetString(LAST_VIEW_KEY, null));
			// The key is read again after each 10-second wait because StoreLastView may push the
			// time forward while this loop waits.
			while ((DateTime.Now - lastView).TotalHours < 8.0)
			{
				yield return new WaitForSeconds(10f);
				lastView = DateTime.Parse(PMPlayerPrefs.GetString(LAST_VIEW_KEY, null));
			}
		}
		while (PMComponent.InstanceExists<PMFBConnect>() || PMComponent.InstanceExists<PMLoadingIndicator>() || PMComponent.InstanceExists<PMSpecialOffer>() || PMComponent.InstanceExists<PMBusyCursor>() || !canShow)
		{
			yield return new WaitForSeconds(0.5f);
		}
		if (!platinumRoomButton.activeInHierarchy)
		{
			yield break;
		}
		if (content)
		{
			Destroy(content);
		}
		// Any earlier pop-in or pop-out is destroyed first, so only one prefab instance lives in
		// content at a time.
		content = PMComponent.InstantiatePrefab(inSrc, transform);
	}

	private IEnumerator StoreLastView()
	{
		// After it starts, this loop runs for the component's lifetime, refreshing the stored time
		// every second while the room stays active.
		while (true)
		{
			if (platinumRoom.activeInHierarchy)
			{
				PMPlayerPrefs.SetString(LAST_VIEW_KEY, DateTime.Now.ToString());
			}
			yield return new WaitForSeconds(1f);
		}
	}

	private void FixedUpdate()
	{
		if (!startedRecording && platinumRoom && platinumRoom.activeInHierarchy)
		{
			// The flag keeps FixedUpdate from starting a second recording coroutine.
			startedRecording = true;
			StartCoroutine(StoreLastView());
		}
	}

	public void ShowPopOut()
	{
		if (content)
		{
			Destroy(content);
		}
		content = PMComponent.InstantiatePrefab(outSrc, transform);
	}

	private void OnClick()
	{
		if (platinumRoomButton)
		{
			platinumRoomButton.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
			ShowPopOut();
		}
	}
}
