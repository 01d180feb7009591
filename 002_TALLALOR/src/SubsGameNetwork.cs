/*
 * Keeps, for each multi-reelset index, a list of symbol substitutions parsed from response data,
 * each giving a reel, a position and a symbol name. ProcessSubsData always replaces that index's
 * list before parsing, so a null payload leaves an empty list. ValidateSubsData instead stores
 * null for the index when the spin response is null.
 */
using System.Collections.Generic;
using UnityEngine;

public class SubsGameNetwork : MultiReelsetGameNetwork
{
	public class SubTriple
	{
		public int reel;
		public int pos;
		public string symbol;
	}
	public Dictionary<int, List<SubTriple>> gameSubs = new Dictionary<int, List<SubTriple>>();

	protected void ProcessSubsData(Reelset reelset, Dictionary<string, object> data, Dictionary<int, List<SubTriple>> storage)
	{
		List<SubTriple> subs = new List<SubTriple>();
		if (storage.ContainsKey(reelset.multiReelsetIndex))
		{
			storage[reelset.multiReelsetIndex] = subs;
		}
		else
		{
			storage.Add(reelset.multiReelsetIndex, subs);
		}

		if (data == null)
			return;

		foreach (var rowColSymbol in data)//for each row-col-symbol
		{

			// Entries whose value is not a nested dictionary are skipped; keys "0", "1" and "2"
			// hold reel, position and symbol, and the int casts throw unless those values are
			// boxed ints.
			if (rowColSymbol.Value as Dictionary<string, object> == null)
				continue;

			var rcs = (Dictionary<string, object>)rowColSymbol.Value;

			var subtriple = new SubTriple();
			subtriple.reel = (int)rcs["0"];
			subtriple.pos = (int)rcs["1"];
			subtriple.symbol = rcs["2"] as string;

			subs.Add(subtriple);

		}

	}

	protected bool ValidateSubsData(Reelset reelset, PMNetworkGame.SSSpinResponse data)
	{
		//subs was cancelled
		if (data == null)
		{
			if (gameSubs.ContainsKey(reelset.multiReelsetIndex))
			{
				gameSubs[reelset.multiReelsetIndex] = null;
			}
			else
			{
				gameSubs.Add(reelset.multiReelsetIndex, null);
			}
			
			return false;
		}
		return true;
	}

}
