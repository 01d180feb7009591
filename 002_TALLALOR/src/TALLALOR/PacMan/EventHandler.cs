using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

namespace TALLALOR.PacMan
{
	/// <summary>
	/// PacMan handler. Pacmans that land on the top reelset walk down the matching main reel,
	/// turning symbols 1 into 13 and all others into 0, before the spin completes.
	/// </summary>
	public class EventHandler : BaseEventHandler<Gameplay, Screens, GameNetwork>
	{
		public Reelset topReelset;
		
		public Reelset wildZoneReelset;
		
		/// <summary>
		/// Used to build wild-zone symbol names: a run of 3 with height 4 looks up "3x4".
		/// </summary>
		public int wildZoneHeight;
		
		public float convertDelay;
		
		public GameObject respinContainer;
		
		public List<AudioClip> wildSounds = new List<AudioClip>();
		
		public bool pacmanDescends = true;
		public bool pacmanReturns = true;
		
		//# store state of whether we should convert wilds or not
		private bool convertWilds;
		
		//# how many wilds are still converting
		private int wildsConverting;
		
		//# variable that determines if the reelset is ready to include in winning paylines check
		//# demo
		//# by default it is set equal to !convertWilds in ReelsetEventHandler.cs
		//# we need to overload it here
		private bool readyToProcess;
		
		//# how many wilds landed during the spin - useful for outputting landing audio
		private int wildsLanded;
		
		
		public override bool ReadyToProcess()
		{
			// AllReelsetsReady polls this, so every converting step must set it back correctly or
			// the wait loops never end.
			return readyToProcess;
		}
		
		
		public override void OnSpinStart(Reelset reelset, int reelID)
		{
			//# call base method like normal
			base.OnSpinStart(reelset, reelID);
			
			//# spin the Pacman reelset when we start spinning main reelset
			if (reelID == 0 && topReelset)
			{
				// Only reel 0 resets state, so this happens once per spin rather than once per
				// reel.
				wildsLanded = 0;
				convertWilds = true;
				
				//# ready to process = false by default
				readyToProcess = false;
				
				for (int i = 0; i < topReelset.ReelsCount; i++)
				{
					// ID 5 is the returned-Pacman symbol set by AnimateTopWild. It is reset to ID
					// 0 before the new spin.
					if (topReelset.GetSymbolID(i, 0) == 5)
					{
						topReelset.SetReelItem(i, 0, 0, false);
					}
				}
				
				topReelset.PopulateWithOverlays(false);
			}
		}
		
		//# demo
		public override void OnOutcomeSet(Reelset reelset)
		{
			//# match pacman reelset state to main reelset
			topReelset.SynchronizeSpin(reelset);
			
			//# check if we're online and if we've received a server response
			if (PMNetwork.Instance.online)
			{
				//# retrieve results from server
				string[] res = ((GameNetwork)PMNetwork.Instance).pacman_spin.Split(',');
				
				//# overwrite outcome for first overlay only, depending on server results
				for (int r = 0; r < reelset.ReelsCount; r++)
				{
					//# top Pacman reelset only contains 5 different symbols: Pacman and 4 Ghosts
					int id = res[r] == "PACMAN" ? 0 : UnityEngine.Random.Range(1, 5);
					
					//# set the first overlay on each reel to generated ID
					//# we need to use targets in case we're starting the reelset in the middle of a spin
					//# if the reelset is tweening then we can't set the reel items directly
					topReelset.SetTargetReelItem(r, 0, id, true);
				}
				
				topReelset.PopulateWithOverlays(false);
				// Re-applies the main outcome after the top reelset has been synchronized.
				reelset.MergeWithReelIDs(reelset.currentReelIDs);
			}
			
			//# call base implementation like normal
			base.OnOutcomeSet(reelset);
		}
		
		//# used to determine if all reelsets are done tweening so we can check winning paylines simultaneously
		private bool AllReelsetsReady()
		{
			// Reelsets without a ReelsetEventHandler count as ready.
			List<Reelset> reelsets = PMSharedData.GetAllActiveReelsets();
			foreach (Reelset r in reelsets)
			{
				if (r.GetComponent(typeof(ReelsetEventHandler)) && !((ReelsetEventHandler)r.GetComponent(typeof(ReelsetEventHandler))).ReadyToProcess())
				{
					return false;
				}
			}
			return true;
		}
		
		//# main method to convert wilds on top reelset
		private IEnumerator ConvertTopWilds(Reelset reelset)
		{
			//# our list tells us the convert wilds overlays tweens have stopped, so set this flag = true
			readyToProcess = true;
			
			//# wait for all reelsets to be ready
			while (!AllReelsetsReady())
			{
				// Yields one frame per poll until the other handlers report ready.
				yield return 0;
			}
			
			//# clear the flag so we don't convert the symbols again
			convertWilds = false;
			
			//# reset number of wilds converting
			wildsConverting = 0;
			
			//# iterate over top reelset
			for (int i = 0; i < topReelset.ReelsCount; i++)
			{
				//# check if symbol is Pacman
				if (topReelset.GetSymbolID(i, 0) == 0)
				{
					//# increment wilds converting count so we know when to end converting
					wildsConverting++;
					
					//# start converting the wild after convertDelay (we add a bit more delay for every wild) seconds
					StartCoroutine(AnimateTopWild(reelset, i, convertDelay + wildsConverting * 0.25f));
				}
			}
			
			//# if for whatever reason there were no wilds converting, just move on to next spin state
			if (wildsConverting == 0) SpinCompleted(reelset);
		}
		
		//# main animation for wilds
		private IEnumerator AnimateTopWild(Reelset reelset, int reelID, float delay)
		{
			// The one-frame yield lets every AnimateTopWild coroutine start before any of them
			// clears readyToProcess.
			yield return 0;
			
			//# not ready to process while converting
			readyToProcess = false;
			
			//# wait for our zoom-in animation
			yield return new WaitForSeconds(delay);
			
			//= ANIMATE THE TOP REEL)
			//# start the zoom-in overlay
			if(pacmanDescends){
				topReelset.AnimateSymbol(0, reelID, 0);
			}
			
			//## stage 1 - wait ~0.2s
			yield return new WaitForSeconds(0.2f);
			
			//# walk the pacman over each visible symbol (at 0.225s per symbol)
			for (int i = 0; i < reelset.GetVisibleSymbols(reelID); i++)
			{
				
				//# if the symbol we're converting is a Blank => convert it into a Pacman wild
				//# other we will just turn it into a numerical symbol
				
				//# these constant values are base ID numbers (no stacking)
				if (reelset.GetSymbolID(reelID, i) == 1)
				{
					// IDs 1, 13 and 0 are base symbol IDs, so stacked variants are not matched.
					reelset.SetReelItem(reelID, i, 13);
				}else{
					reelset.SetReelItem(reelID, i, 0);
				}
				
				//# stage 2 - wait ~0.225
				yield return new WaitForSeconds(0.225f);
			}
			
			//# this wild is done converting
			wildsConverting--;
			
			
			//# zoom-out overlay still needs to play
			if(pacmanReturns){
				topReelset.DeleteOverlay(reelID, 0, true);
				// Marks the reel with ID 5; the wild-zone pass below groups runs of this ID.
				topReelset.SetReelItem(reelID, 0, 5);
				topReelset.AnimateSymbol(5, reelID, 0);
			}
			
			
				
			//# last wild, ready to process = true
			if (wildsConverting == 0)
			{
				// Only the last wild to finish runs the wrap-up and calls SpinCompleted, so it is
				// called once.
				yield return new WaitForSeconds(0.15f);
				readyToProcess = true;
				
				//# if all reelsets are ready, then we can stop waiting
				while (!AllReelsetsReady())
				{
					yield return 0;
				}
				
				//# wait 1 frame
				yield return 0;
				
				//# reset flag
				readyToProcess = false;
				
				if(pacmanReturns && wildZoneReelset){
					//# determine the top reels with wilds on them
					//# then find the info up on these reels and create a new symbol with that info
					//#on the wildZoneReelset
					//# after that, we pass this info into the GetSymbolID method
					//# this should always succeed since we just added the symbol associated with this info
					int startReel = 0, size = 0;
						// Groups adjacent ID 5 reels into runs. For example, reels 1, 2 and 3
						// place a single "3x<height>" symbol at reel 1.
						for (int reel = 0; reel < topReelset.ReelsCount; reel++)
						{
							//# this conditional only checks for when an empty
							//# reel is detected so the symbol is placed correctly across the
							//# wild reelset
							if (topReelset.GetSymbolID(reel, 0) == 5)
							{
								if (size == 0)
								{
									startReel = reel;
									size = 1;
								}
								else
								{
									size++;
								}
							}
							//# at this conditional, we just make sure that we only place the wild
							//# where there are wilds
							else if (size > 0)
							{
								// Assumes a symbol with this name exists; the lookup result is
								// used as is.
								int xWildID = wildZoneReelset.symbols.GetSymbolID(size + "x" + wildZoneHeight);
								wildZoneReelset.SetReelItem(startReel, 0, xWildID);
								wildZoneReelset.AnimateSymbol(xWildID, startReel, 0);
								size = 0;
							}
						}
						
						//# place the last group of wilds when it reaches the end of the top reelset
						if (size > 0)
						{
							// Closes a run that reaches the last reel.
							int xWildID = wildZoneReelset.symbols.GetSymbolID(size + "x" + wildZoneHeight);
							wildZoneReelset.SetReelItem(startReel, 0, xWildID);
							wildZoneReelset.AnimateSymbol(xWildID, startReel, 0);
						}
						
						//# coroutine will wait until Pacman wilds have stopped animating before deleting them
						yield return new WaitForSeconds(2f);
						
						//# we clear the wildZoneReelset so we don't have weird payouts in between multiplier and wilds
						int emptyID = wildZoneReelset.symbols.GetSymbolID("EMPTY");
						// The wild zone is emptied after two seconds, before the payline check
						// that follows.
						for (int reel = 0; reel < wildZoneReelset.ReelsCount; reel++)
						{
							wildZoneReelset.SetReelItem(reel, 0, emptyID);
						}
					}
					
					readyToProcess = true;
					//# if all reelsets are ready, then we can stop waiting
					while (!AllReelsetsReady())
					{
						yield return 0;
					}
				
				//# continue onto next spin state
				SpinCompleted(reelset);
			}
		}
		
		//# demo
		public override void OnSpinEnd(Reelset reelset)
		{
			//# allow Pacman reelset to spin again
			topReelset.canRespin = true;
			
			//# stop any topReelset tweens
			topReelset.Terminate(false);
			
			//# demo
			//# disable any respin icons as well
			if (respinContainer)
			{
				foreach (Transform child in respinContainer.transform)
				{
					child.gameObject.SetActive(false);
				}
			}
			
			//# call base implementation
			base.OnSpinEnd(reelset);
		}
		
		//# demo
		protected override void SpinCompleted(Reelset reelset)
		{
			// The first call diverts to ConvertTopWilds. That coroutine clears convertWilds, so
			// the second call falls through to the base.
			if (convertWilds)
			{
				//# coroutine will convert wilds, then call spinCompleted again
				StartCoroutine(ConvertTopWilds(reelset));
				return;
			}
			
			//# all Pacmans are converted, allow Pacman reelset to spin again
			topReelset.canSpin = true;
			
			//# continue onto next spin state
			base.SpinCompleted(reelset);
		}
		
		//# demo
		protected override void OnRespin(Reelset reelset)
		{
			//# call base implementation like normal
			base.OnRespin(reelset);
			
			//# enable respin icon associated with reel that's spinning
			if (respinContainer)
			{
				for (int r = 0; r < reelset.ReelsCount; r++)
				{
					if (reelset.GetSpinState(r) == ReelsetTypes.eSpinState.SpinState_Spin)
					{
						foreach (Transform child in respinContainer.transform)
						{
							// Only the child named after the first spinning reel's index stays
							// active.
							child.gameObject.SetActive(child.gameObject.name == r.ToString());
						}
						break;
					}
				}
			}
		}
		
		//# demo
		public override void OnReelLand(Reelset reelset, int reelID)
		{
			//# call base implementation like normal
			base.OnReelLand(reelset, reelID);
			
			//# play wild sound for each wild that lands
			if (topReelset.GetTargetSymbolID(reelID, 0) == 0)
			{
				// One clip per landed wild in order. More wilds than clips throws.
				PMMusicSource.instance.PlayOneShot(wildSounds[wildsLanded], 1.0f);
				wildsLanded++;
			}
		}
	}
}
