// Stand-in for NGUI's UIGrid: Reposition lays the children out in cells, in the order of their names.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public enum Arrangement
	{
		Horizontal
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool hideInactive = true;

	/// <summary>
	/// Cells run from the grid's origin rightwards (Horizontal) or downwards (Vertical), starting
	/// a new line after maxPerLine cells when it is above zero.
	/// </summary>
	public void Reposition()
	{
		var children = new List<Transform>();
		foreach (Transform child in transform)
		{
			if (child != null && (!hideInactive || child.gameObject.activeSelf))
				children.Add(child);
		}
		children.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		for (int i = 0; i < children.Count; i++)
		{
			int along = maxPerLine > 0 ? i % maxPerLine : i;
			int across = maxPerLine > 0 ? i / maxPerLine : 0;
			var p = children[i].localPosition;
			if (arrangement == Arrangement.Horizontal)
				children[i].localPosition = new Vector3(along * cellWidth, -across * cellHeight, p.z);
			else
				children[i].localPosition = new Vector3(across * cellWidth, -along * cellHeight, p.z);
		}
	}
}
