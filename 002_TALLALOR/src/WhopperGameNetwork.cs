/*
 * Adds a second per-reelset substitution map, roseSubs, shaped like the inherited gameSubs.
 */
using System.Collections.Generic;
using UnityEngine;

public class WhopperGameNetwork : SubsGameNetwork
{
	public Dictionary<int, List<SubTriple>> roseSubs = new Dictionary<int, List<SubTriple>>();
}
