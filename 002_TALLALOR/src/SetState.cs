using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// On click, sets each listed non-null object active or inactive; if an object is listed twice, the
/// later entry wins.
/// </summary>
public class SetState : MonoBehaviour
{
	[System.Serializable]
	public class StatePair
	{
		public GameObject target;

		public bool newState;
	}

	public List<StatePair> targets = new List<StatePair>();

	private void OnClick()
	{
		foreach (StatePair pair in targets)
		{
			if (pair.target != null)
			{
				pair.target.SetActive(pair.newState);
			}
		}
	}
}
