/*
 * Holds the static registry that every PMSharedValue adds itself to. ClearAllListeners empties
 * each registered value's listeners and drops null entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PMListener<T>
{
	public MonoBehaviour owner;
	public Action<T> listener;
}

public class PMSharedStorage
{
	protected static List<PMNotifier> sharedData = new List<PMNotifier>();
	
	public static void ClearAllListeners()
	{
		var removeList = new List<PMNotifier>();

		foreach (var n in sharedData)
		{
			if (n != null)
				n.ClearListeners();
			else
				removeList.Add(n);
		}

		foreach (var n in removeList)
			sharedData.Remove(n);
	}
}
