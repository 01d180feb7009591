/*
 * Fills one award row through its children found by name: "Label1" gets the title, "Label2" the
 * description, and the "Won" mark shows only for won awards; missing children are skipped.
 */
using UnityEngine;

/// <summary>
/// One row of the awards list.
/// </summary>
public class PMAwardsItem : PMComponent
{
	[HideInInspector]
	public bool won;

	public virtual void UpdateAwardItem(string name, UIAtlas atlas, GameObject awardListPrefab, string spritename, float coins, int stars, string label2, bool won)
	{
		var label = transform.FindChild("Label1");
		if (label)
			label.GetComponent<UILabel>().text = name;

		var second = transform.FindChild("Label2");
		if (second)
			second.GetComponent<UILabel>().text = label2;

		var mark = transform.FindChild("Won");
		if (mark)
			mark.gameObject.SetActive(won);

		this.won = won;
	}
}
