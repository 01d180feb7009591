using UnityEngine;
using System;
using System.Collections.Generic;

namespace TALLALOR.mayangoldSS
{
	/// <summary>
	/// MayanGold handler. It turns an MW1 sub into a full wild reel unless the server has flagged
	/// that reel for nudging.
	/// </summary>
	public class EventHandler : WhopperReelsEventHandler<Gameplay, Screens, GameNetwork>
	{
		/// <summary>
		/// The placeWilds dictionary records reels that already received MW1 handling, so repeat
		/// subs on the same reel are skipped. PlaceStickySymbols clears it.
		/// </summary>
		public List<string> whopperTriggers = new List<string>();
		
		//# store state of wild placements to only do it once
		private Dictionary<int, bool> placeWilds = new Dictionary<int, bool>();
		
		
		public override bool ProcessSub(Reelset reelset, SubsGameNetwork.SubTriple sub)
		{
			if (sub.symbol == "MW1")
			{
				//# state for reel hasn't been stored yet
				if (!placeWilds.ContainsKey(sub.reel))
				{
					// The key is added even when no wilds get placed, so a flagged reel is not
					// checked again until the clear.
					placeWilds.Add(sub.reel, true);
					
					//# make sure the reel is not supposed to contain 3 sticky Wilds
					if (!((GameNetwork)PMNetwork.Instance).mayanWilds[(sub.reel - 3).ToString()])
					{
						int wildID = reelset.symbols.GetSymbolID("MW1");
						
						//# place a sticky wild for each visible symbol on the reel
						for (int i = 0; i < reelset.GetReelHeight(sub.reel); i++)
						{
							reelset.SetReelItem(sub.reel, i, wildID);
						}
					}
				}
				
				//# not an actual sub on the reelset - return true to prevent issues
				return true;
			}
			
			//# the following subs need no further processing
			if (sub.symbol == "2x" || sub.symbol == "3x" || sub.symbol == "WDl" || sub.symbol == "MW1")
			{
				// The MW1 check here never matches, because MW1 has already returned above.
				return true;
			}
			
			//# call base method like normal
			return base.ProcessSub(reelset, sub);
		}
		
		/// <summary>
		/// Runs the base pass first, then overwrites the results for reels 3 and 4 with the
		/// server's nudge flags during a feature.
		/// </summary>
		protected override void DetermineTriggerReels(Reelset reelset)
		{
			//# base implementation sets any reel with a "WDl" sub as trigger
			base.DetermineTriggerReels(reelset);
			
			GameNetwork net = (GameNetwork)PMNetwork.Instance;
			
			//# make sure we are on a feature and wilds are cached
			if (net.mayanWilds != null)
			{
				//# reels 3 and 4 are nudge reels
				//# network caches a dictionary with "0" or "1" being the nudge reels
				//# check server result for whether to nudge each reel
				triggerReels[3] = net.mayanWilds["0"];
				// Assumes triggerReels has at least 5 entries.
				triggerReels[4] = net.mayanWilds["1"];
			}
		}
		
		/// <summary>
		/// A nudge reel becomes all wilds when its sub count reaches its visible symbol count. For
		/// example, 3 subs on a reel showing 3 symbols fills it.
		/// </summary>
		protected override void PlaceStickySymbols(Reelset reelset)
		{
			GameNetwork net = (GameNetwork)PMNetwork.Instance;
			
			//## see if we need to process any subs for this reelset
			List<SubsGameNetwork.SubTriple> subs = net.gameSubs.ContainsKey(reelset.multiReelsetIndex) ? net.gameSubs[reelset.multiReelsetIndex] : null;
			// With no subs for this reelset, placeWilds is not cleared and only the base placement
			// runs.
			if (subs != null && subs.Count > 0)
			{
				//# keep track of how many subs exist on each reel
				int[] reelSubsCount = new int[reelset.ReelsCount];
				
				//# iterate over subs
				foreach (SubsGameNetwork.SubTriple sub in subs)
				{
					//# increment number of subs for this reel
					reelSubsCount[sub.reel]++;
				}
				
				//# get the ID of our sticky wild
				int wildID = reelset.symbols.GetSymbolID("MW1");
				
				//# iterate over the 2 nudge reels
				for (int reel = 3; reel < reelset.ReelsCount; reel++)
				{
					//# make sure there are [visible symbols] subs on this nudge reel
					if (reelSubsCount[reel] >= reelset.GetVisibleSymbols(reel))
					{
						//# replace all symbols on the reel with sticky wild
						for (int i = 0; i < reelset.GetReelHeight(reel); i++)
						{
							// GetReelHeight is used here rather than the visible count, so hidden
							// rows become wilds as well.
							reelset.SetReelItem(reel, i, wildID);
						}
					}
				}
				
				//# clear this dictionary or else there will be a conflict in winning paylines checks
				placeWilds.Clear();
			}
			
			//# call base implementation
			base.PlaceStickySymbols(reelset);
		}
	}
}
