using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class PMDigitsDisplay : MonoBehaviour 
{
    public float displayValue;
	private float lastValue = 0;
	public bool leadingZeros = true; // if yes, than will fill with 0's the whole display
	
	// cache to reduce the number of CPU calls
	private List<string> currentValues = new List<string> ();
	private List<UILabel> currentChildren = new List<UILabel> ();
	
	void FixedUpdate()
	{
		if (lastValue == displayValue)
		{
			// nothing needs to get updated
			return;
		}
        UpdateDigits();
	}
	
	/// <summary>
	/// Cache only grows. Slot i holds the child named i+1 (the ones digit is child "1") or null,
	/// and the text it shows, null until the first draw.
	/// </summary>
	void UpdateCache(int digitCount)
	{
		if (digitCount != currentValues.Count)
		{
			for (int i = currentValues.Count; i < digitCount; i++)
			{
				currentValues.Add(null);
				Transform ch = transform.FindChild((i + 1).ToString());
				if (ch != null)
				{
					UILabel label = ch.GetComponent<UILabel>();
					currentChildren.Add(label);
				}
				else
				{
					currentChildren.Add(null);
				}
			}
		}
	}

    void UpdateDigits ()
	{
        var digitCount = transform.childCount;
        UpdateCache(digitCount);

		// The fractional part is dropped; digits past the child count are not shown.
		var iDisplayValue = (int)displayValue;
		
		for (int i=0; i<digitCount; i++)
		{
			var label = currentChildren[i];
			
			// stop at the first child without a label
			if (!label)
			{
				break;
			}
			
			int value = iDisplayValue % 10;
			iDisplayValue /= 10;
			// Without leading zeros a digit is blanked only when it and every higher digit are 0,
			// so a value of 0 shows nothing at all.
			var text = !leadingZeros ? iDisplayValue == 0 && value == 0 ? string.Empty : value.ToString() : value.ToString();
			
			if (text == currentValues[i])
			{
				// skip refresh if it's the same text
				continue;
			}
			
			currentValues[i] = text;
			label.text = text;
		}
		
		lastValue = displayValue;
	}
}
