using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace TALLALOR.mayangoldSS
{
	/// <summary>
	/// MayanGold network layer. It maps server spin data to MGSpinResponse and caches the
	/// nudge-reel flags for the event handler.
	/// </summary>
	public class GameNetwork : WhopperGameNetwork
	{
		//# store extra info from server that we'll use to place wilds
		public Dictionary<string, bool>			mayanWilds;
		/// <summary>
		/// Cached multi-reelset feature response, shared by all reelsets through the getter and
		/// setter lambdas passed to PostMultiSpinData.
		/// </summary>
		private MGKingSpinResponseSet			featureSpinResponse;
		
		
		/// <summary>
		/// Selects this reelset's entry by its multiReelsetIndex as a string. A missing key throws.
		/// </summary>
		private PMNetworkGame.SSSpinResponse ExtractFeature(MGKingSpinResponseSet sets, Reelset r)
		{
			MGSpinData res = sets.res[r.multiReelsetIndex.ToString()];
			MGSpinResponse mres = new MGSpinResponse();
			mres.res = res;
			mres.mayan_subs = res.mayan_subs;
			mres.mayan_roses = res.mayan_roses;
			
			//# store wild info from server to pass to event handler
			mayanWilds = res.mayan_wilds;
			
			// Overwritten by each reelset's extract, so mayanWilds holds the flags of the last
			// reelset extracted.
			return mres;
		}
		
		/// <summary>
		/// On a normal spin mayanWilds is set to null, and DetermineTriggerReels relies on that
		/// null to skip nudging.
		/// </summary>
		private PMNetworkGame.SSSpinResponse ExtractNormal(MGKingSpinResponse res)
		{
			MGSpinResponse mres = new MGSpinResponse();
			mres.res = res.res;
			mres.mayan_subs = res.res.mayan_subs;
			mres.mayan_roses = res.res.mayan_roses;
			
			//# clear any existing wild info
			mayanWilds = null;
			
			return mres;
		}
		
		/// <summary>
		/// Normal spins use the single-response format, MGKingSpinResponse.
		/// </summary>
		protected override IEnumerator PostSpinToServerSS(WWWForm form, Reelset r, System.Action<PMNetworkGame.SSSpinResponse> result)
		{
			//# call proper POST method to server
			yield return StartCoroutine(PostNormalSpinData<MGKingSpinResponse>(form, r, result, ExtractNormal));
		}
		
		/// <summary>
		/// Feature spins use the per-reelset format, MGKingSpinResponseSet, and add feature_id to
		/// the form.
		/// </summary>
		protected override IEnumerator PostFeatureSpinToServerSS(WWWForm form, Reelset r, System.Action<PMNetworkGame.SSSpinResponse> result)
		{
			//# call proper POST method to server
			//# also send a feature_id so the server can identify the feature to spins on
			yield return StartCoroutine(PostMultiSpinData(form, r, (WWWForm content) => {
				content.AddField("feature_id", featureID);
			}, "feature_spin", result, ExtractFeature, (MGKingSpinResponseSet value)=>{
				featureSpinResponse = value;
			}, ()=>{
				return featureSpinResponse;
			}));
		}
		
		/// <summary>
		/// Roses are processed only on feature spins. An invalid response leaves both sub tables
		/// untouched.
		/// </summary>
		protected override void CustomProcessFeatureSS(Reelset reelset, PMNetworkGame.SSSpinResponse result)
		{
			MGSpinResponse res = result as MGSpinResponse;
			
			//# post-processing on data
			//# ValidateSubsData is a helper method that checks response format
			if (!ValidateSubsData(reelset, res)) return;
			ProcessSubsData(reelset, res.mayan_subs, this.gameSubs);
			ProcessSubsData(reelset, res.mayan_roses, this.roseSubs);
		}
		
		protected override void CustomProcessNormalSS(Reelset reelset, PMNetworkGame.SSSpinResponse result)
		{
			MGSpinResponse res = result as MGSpinResponse;
			
			//# post-processing on data
			//# ValidateSubsData is a helper method that checks response format
			if (!ValidateSubsData(reelset, res)) return;
			ProcessSubsData(reelset, res.mayan_subs, this.gameSubs);
		}
		
		/// <summary>
		/// On resume only mayan_subs is restored; roses and mayanWilds are not rebuilt here.
		/// </summary>
		protected override void CustomResumeFeature()
		{
			//# check if we prematurely quit a feature
			//# we need to process subs on all reelsets in case we ended on the first feature spin
			//# network will automatically re-send feature_id if needed on next POST
			if (PMNetworkGame.unfinishedFeature.ContainsKey("mayan_subs"))
			{
				Dictionary<string, object> data = PMNetworkGame.unfinishedFeature["mayan_subs"] as Dictionary<string, object>;
				// A wrong-typed entry aborts silently.
				if (data == null) return;
				
				List<Reelset> reelsets = PMSharedData.GetAllReelsets();
				foreach (Reelset r in reelsets)
				{
					//# make sure we have subs for this reelset
					if (data.ContainsKey(r.multiReelsetIndex.ToString()))
					{
						Dictionary<string, object> d = data[r.multiReelsetIndex.ToString()] as Dictionary<string, object>;
						
						//# process the subs
						ProcessSubsData(r, d, this.gameSubs);
					}
				}
			}
		}
		
		/// <summary>
		/// Endpoint table for the standard MayanGold game. Unknown types return null.
		/// </summary>
		public static string GameURLSS(string type)
		{
			switch (type)
			{
				case "spin":
					return "games/mayan_gold/spin.php";
				case "feature_spin":
					return "games/mayan_gold/feature_spin.php";
				case "awards":
					return "games/mayan_gold/get_awards.php";
				case "paytable":
					return "games/mayan_gold/paytable.php";
				case "start_session":
					return "games/mayan_gold/game_session.php";
				case "gamble_spin":
					return "games/mayan_gold/spin_gamble.php";
				case "gamble_finish":
					return "games/mayan_gold/spin_gamble_finish.php";
			}
			return null;
		}
		
		#region DataTypes
		/// <summary>
		/// Per-reelset spin payload. The field names must match the server's JSON keys.
		/// </summary>
		[System.Serializable]
		public class MGSpinData : PMNetworkGame.SSSpinResponse.SSSpinData
		{
			public Dictionary<string, object> 	mayan_subs;
			public Dictionary<string, object> 	mayan_roses;
			public Dictionary<string, bool> 	mayan_wilds;
		}

		[System.Serializable]
		public class MGSpinResponse : PMNetworkGame.SSSpinResponse
		{
			public Dictionary<string, object> 	mayan_subs;
			public Dictionary<string, object> 	mayan_roses;
			public Dictionary<string, bool> 	mayan_wilds;
		}

		/* KingCat style */
		[System.Serializable]
		public class MGKingSpinResponse
		{
			public MGSpinData res;
		}

		[System.Serializable]
		public class MGKingSpinResponseSet
		{
			public Dictionary<string, MGSpinData> res;
		}
		#endregion
	}
}
