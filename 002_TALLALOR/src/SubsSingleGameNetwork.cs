/*
 * Single-reelset form of the substitution parsing: one list is cleared and refilled from each
 * payload. A null payload leaves the list empty, and a null spin response empties it as well and
 * makes ValidateSubsData return false.
 */
using System.Collections.Generic;
using UnityEngine;

public class SubsSingleGameNetwork : FeatureGameNetwork
{
	public class SubTriple
	{
		public int reel;
		public int pos;
		public string symbol;
	}

	private List<SubTriple> gameSubs = new List<SubTriple>();

	protected void ProcessSubsData(Reelset reelset, Dictionary<string, object> data)
	{
		gameSubs.Clear();

		if (data == null)
			return;
		
		foreach (var rowColSymbol in data)//for each row-col-symbol
		{
			
			// Same entry format as the multi-reelset parser: keys "0", "1" and "2" in a nested
			// dictionary.
			if (rowColSymbol.Value as Dictionary<string, object> == null)
				continue;
			
			var rcs = (Dictionary<string, object>)rowColSymbol.Value;
			
			var subtriple = new SubTriple();
			subtriple.reel = (int)rcs["0"];
			subtriple.pos = (int)rcs["1"];
			subtriple.symbol = rcs["2"] as string;
			
			gameSubs.Add(subtriple);
			
		}
		
	}
	
	protected bool ValidateSubsData(Reelset reelset, PMNetworkGame.SSSpinResponse data)
	{
		//subs was cancelled
		if (data == null)
		{
			gameSubs.Clear();
			
			return false;
		}
		return true;
	}
	
}
