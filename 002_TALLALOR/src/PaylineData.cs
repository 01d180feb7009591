/*
 * Holds slot payline layouts. PaylineData is one line: a per-reel element list plus win state
 * (Active, PayAmount, symbol and count). PaylineConfig is a named, serialized set of lines sized
 * by a reel count. The PaylineCount and ReelCount setters grow or shrink the lists in place, so
 * setting ReelCount before PaylineCount gives new lines the right length.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary> This class is used by the line editor to store payline data.
/// </summary>
[System.Serializable]
public class PaylineData
{
	public PaylineOrder order;
	public List<int> elements = new List<int>();
	public bool Enabled = true;
	public bool Active;
	public float PayAmount;
	public Color color = new Color(1f,1f,1f,1f);
	public int SymbolID;
	public int SymbolCount;
}

/// <summary>Used to store paylines that are created with the line editor.</summary>
[System.Serializable]
public class PaylineConfig
{
	[SerializeField] private bool dynamic;		/// Dynamic will disable all input validation
	[SerializeField] private int reels;			/// sets the number of elements per payline

	public string name = string.Empty;
	[SerializeField] private List<PaylineData> paylines= new List<PaylineData>();

	public GameObject PaylineButtons;

	public bool fromServer = false;

	public List<Color> fromServerColors; 

	public bool Dynamic { get { return dynamic; } set {
		if(dynamic == value) return;
		dynamic = value;
		if(dynamic) ClearPaylines();
	} }

	public int PaylineCount {
		get { return paylines.Count; }
		set {
			if(paylines.Count==value) return;
			// Each new line gets one element of value 1 per reel. Server colors cycle by index, so
			// with two colors the third line gets the first. fromServerColors must not be null
			// when fromServer is set.
			if(paylines.Count < value) {
				while(paylines.Count < value) {
					PaylineData np = new PaylineData();
					for(int i=0;i<reels;i++) {
						np.elements.Add(1);
					}					
					if (fromServer&&fromServerColors.Count>0)
						np.color = fromServerColors[(paylines.Count)%fromServerColors.Count];
					paylines.Add(np);
				}
			} else {
				while(paylines.Count > value) {
					paylines.RemoveAt(paylines.Count-1);
				}
			}
		}
	}
	
	public void AddPayline(PaylineData payline) {
		paylines.Add(payline);
	}

	public void ClearPaylines() {
		paylines.Clear();
	}

	/// <summary>
	/// Only the upper bound is checked: an id at or past the count returns null, while a negative
	/// id throws.
	/// </summary>
	public PaylineData GetPaylineData(int id) {
		if(id >= paylines.Count) return null;
		return paylines[id];
	}

	public void RemovePayline(int id) {
		if(id >= paylines.Count) return;
		paylines.RemoveAt(id);
	}

	/// <summary>
	/// Copies only order and elements. The copy goes to the end of the list with a white color,
	/// Enabled true and no win data.
	/// </summary>
	public void DuplicatePayline(int id) {
		if(id >= paylines.Count) return;

		PaylineData payline = paylines[id];
		PaylineData newLine = new PaylineData();
		newLine.order = payline.order;

		foreach(int el in payline.elements) {
			newLine.elements.Add(el);
		}
		
		paylines.Add(newLine);
	}

	public int ReelCount {
		get { return reels; }
		set {
			if(reels==value) return;
			/// set the number of reels
			reels = value;

			// Dynamic configs keep each line's element list as is; otherwise each list is padded
			// with 0 or trimmed from the end.
			if(dynamic) return;

			for(int i=0;i<paylines.Count;i++) {
				List<int> elements = paylines[i].elements;
				if(elements.Count < value) {
					while(elements.Count < value) {
						elements.Add(0);
					}
				} else {
					while(elements.Count > value) {
						elements.RemoveAt(elements.Count-1);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Sums PayAmount over enabled lines; Active is not consulted.
	/// </summary>
	public float GetTotalPayout() {
		float total = 0f;
		foreach(PaylineData data in paylines) {
			if (! data.Enabled) {
				continue;
			}
			total += data.PayAmount;
		}
		return total;
	}
}
