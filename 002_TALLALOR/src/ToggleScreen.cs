/*
 * Button that steps through sibling screen containers sorted by object name. OnClick activates
 * only the container at the active index plus direction, then every ToggleScreen instance
 * recomputes whether its button is inactive.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ToggleScreen : PMComponent 
{

	public int direction;
	private PMScreenContainer[] screens;

	private int GetScreenID()
	{
		for (int i = 0; i < screens.Length; ++i)
		{
			if (screens[i].gameObject.activeSelf)
				return i;
		}
		return -1;
	}

	int CompareScreens(PMScreenContainer a, PMScreenContainer b)
	{
		return String.Compare(a.gameObject.name, b.gameObject.name);
	}

	void Start()
	{
		screens = transform.parent.GetComponentsInChildren<PMScreenContainer>(true);
		Array.Sort<PMScreenContainer>(screens, this.CompareScreens);
		UpdateState();
	}

	void OnClick()
	{
		int screenID = GetScreenID();
		// With no screen active the index starts at -1, so direction 1 activates screen 0; an
		// out-of-range result deactivates every screen.
		screenID += direction;
		for (int i = 0; i < screens.Length; ++i)
		{
			screens[i].gameObject.SetActive(i == screenID);
		}
		List<ToggleScreen> instances = GetInstances<ToggleScreen>();
		foreach (ToggleScreen instance in instances)
		{
			instance.UpdateState();
		}
	}
	
	private void UpdateState()
	{
		if (screens == null || screens.Length == 0)
		{
			gameObject.GetComponent<UIImageButton>().IsInactive = true;
			return;
		}

		int screenID = GetScreenID()+direction;
		// With 3 screens, the last one active and direction 1, the index is 3, so the forward
		// button becomes inactive.
		gameObject.GetComponent<UIImageButton>().IsInactive = (screenID < 0 || screenID >= screens.Length);
	}
}
