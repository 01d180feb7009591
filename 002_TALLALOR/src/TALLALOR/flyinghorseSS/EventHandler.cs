/*
 * Adds a respin sub-feature to the sweet-zone event handling. When reel 0 starts spinning and the
 * network reports an active sub-feature, a RESPIN symbol is placed and animated on the sweet-zone
 * reelset and a flag is set. Once the outcome is set, that flag fills the trigger reel and its two
 * neighbours with permanent "Wd" symbols. At spin completion during a respin the sweet zone is
 * cleared, and convertSubs is turned off unless a trigger symbol is present.
 */
using UnityEngine;
using System;

namespace TALLALOR.flyinghorseSS
{
	public class EventHandler : SweetZoneEventHandler<Gameplay, Screens, GameNetwork>
	{
		/// <summary>
		/// Static, so a respin started through one handler instance is seen by every instance.
		/// </summary>
		static bool respinActive;

		public Reelset triggerReelset;
		
		public override void OnSpinStart(Reelset reelset, int reelID)
		{
			base.OnSpinStart(reelset, reelID);

			if (reelID == 0 && sweetZoneReelset)
			{
				if ((PMNetwork.Instance as GameNetwork).subFeatureActive)
				{
					int respin = sweetZoneReelset.symbols.GetSymbolID("RESPIN");
					sweetZoneReelset.SetReelItem((PMNetwork.Instance as GameNetwork).subFeatureTrigger, 1, respin, false);
					sweetZoneReelset.AnimateSymbol(respin);
					respinActive = true;
				}
				else
				{
					respinActive = false;
				}
			}
		}
		
		public override void OnOutcomeSet(Reelset reelset)
		{
			base.OnOutcomeSet(reelset);
			
			if (respinActive)
			{
				int blocker = reelset.symbols.GetSymbolID("Wd");
				int trigger = (PMNetwork.Instance as GameNetwork).subFeatureTrigger;
				// For trigger reel 2, reels 1, 2 and 3 are locked on every visible row.
				int left = trigger - 1;
				int right = trigger + 1;
				for (int row = 0; row < reelset.GetMaxVisibleSymbols(); ++row)
				{
					reelset.SetTargetReelItem(left, row, blocker);
					reelset.SetTargetReelItem(trigger, row, blocker);
					reelset.SetTargetReelItem(right, row, blocker);
					reelset.StorePermanentSymbol(left, row, false, true, true);
					reelset.StorePermanentSymbol(trigger, row, false, true, true);
					reelset.StorePermanentSymbol(right, row, false, true, true);
				}
			}
		}
		
		bool HasTriggers(Reelset reelset)
		{
			// Checks the target symbols of triggerReelset when one is assigned, otherwise those of
			// the reelset that finished.
			var source = triggerReelset ? triggerReelset : reelset;
			int trigger = source.symbols.GetSymbolID(sweetZoneTrigger);
			for (int i = 0; i < source.ReelsCount; ++i)
			{
				for (int j = 0; j < source.GetVisibleSymbols(i); ++j)
				{
					if (source.GetTargetSymbolID(i, j) == trigger)
						return true;
				}
			}
			
			return false;
		}
		
		protected override void SpinCompleted(Reelset reelset)
		{
			if (respinActive)
			{
				if (sweetZoneReelset)
				{
					ClearSweetZone();
				}
				
				if (HasTriggers(reelset))
				{
					base.SpinCompleted(reelset);
				}
				else
				{
					convertSubs = false;
					base.SpinCompleted(reelset);
				}
			}
			else
			{
				base.SpinCompleted(reelset);
			}
		}
	}
}
