using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace TALLALOR.motzamagicSS
{
	/// <summary>
	/// MotzaMagic network layer. It mirrors MayanGold without the nudge-reel wilds.
	/// </summary>
	public class GameNetwork : WhopperGameNetwork
	{
		/// <summary>
		/// Shared feature response cache, read and written through the lambdas in
		/// PostFeatureSpinToServerSS.
		/// </summary>
		private MMKingSpinResponseSet	featureSpinResponse;
		
		
		/// <summary>
		/// A missing reelset index key throws.
		/// </summary>
		private PMNetworkGame.SSSpinResponse ExtractFeature(MMKingSpinResponseSet sets, Reelset r)
		{
			MMSpinData res = sets.res[r.multiReelsetIndex.ToString()];
			MMSpinResponse mres = new MMSpinResponse();
			mres.res = res;
			mres.motza_subs = res.motza_subs;
			mres.motza_roses = res.motza_roses;
			return mres;
		}
		private PMNetworkGame.SSSpinResponse ExtractNormal(MMKingSpinResponse res)
		{
			MMSpinResponse mres = new MMSpinResponse();
			mres.res = res.res;
			mres.motza_subs = res.res.motza_subs;
			mres.motza_roses = res.res.motza_roses;
			return mres;
		}
		/// <summary>
		/// Normal spins use the single-response format.
		/// </summary>
		protected override IEnumerator PostSpinToServerSS(WWWForm form, Reelset r, System.Action<PMNetworkGame.SSSpinResponse> result)
		{
			//# call proper POST method to server
			yield return StartCoroutine(PostNormalSpinData<MMKingSpinResponse>(form, r, result, ExtractNormal));
		}
		
		/// <summary>
		/// Feature spins send feature_id and parse the per-reelset response set.
		/// </summary>
		protected override IEnumerator PostFeatureSpinToServerSS(WWWForm form, Reelset r, System.Action<PMNetworkGame.SSSpinResponse> result)
		{
			//# call proper POST method to server
			//# also send a feature_id so the server can identify the feature to spins on
			yield return StartCoroutine(PostMultiSpinData(form, r, (WWWForm content) => {
				content.AddField("feature_id", featureID);
			}, "feature_spin", result, ExtractFeature, (MMKingSpinResponseSet value)=>{
				featureSpinResponse = value;
			}, ()=>{
				return featureSpinResponse;
			}));
		}
		
		/// <summary>
		/// Roses are processed only on feature spins. An invalid response leaves the sub tables
		/// untouched.
		/// </summary>
		protected override void CustomProcessFeatureSS(Reelset reelset, PMNetworkGame.SSSpinResponse result)
		{
			MMSpinResponse res = result as MMSpinResponse;
			
			//# post-processing on data
			//# ValidateSubsData is a helper method that checks response format
			if (!ValidateSubsData(reelset, res)) return;
			ProcessSubsData(reelset, res.motza_subs, this.gameSubs);
			ProcessSubsData(reelset, res.motza_roses, this.roseSubs);
		}
		
		protected override void CustomProcessNormalSS(Reelset reelset, PMNetworkGame.SSSpinResponse result)
		{
			MMSpinResponse res = result as MMSpinResponse;
			
			//# post-processing on data
			//# ValidateSubsData is a helper method that checks response format
			if (!ValidateSubsData(reelset, res)) return;
			ProcessSubsData(reelset, res.motza_subs, this.gameSubs);
		}
		
		/// <summary>
		/// On resume only motza_subs is restored into gameSubs.
		/// </summary>
		protected override void CustomResumeFeature()
		{
			//# check if we prematurely quit a feature
			//# we need to process subs on all reelsets in case we ended on the first feature spin
			//# network will automatically re-send feature_id if needed on next POST
			if (PMNetworkGame.unfinishedFeature.ContainsKey("motza_subs"))
			{
				Dictionary<string, object> data = PMNetworkGame.unfinishedFeature["motza_subs"] as Dictionary<string, object>;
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
		/// Endpoint table for the standard MotzaMagic game. Unknown types return null.
		/// </summary>
		public static string GameURLSS(string type)
		{
			switch (type)
			{
				case "spin":
					return "games/motza_magic/spin.php";
				case "feature_spin":
					return "games/motza_magic/feature_spin.php";
				case "awards":
					return "games/motza_magic/get_awards.php";
				case "paytable":
					return "games/motza_magic/paytable.php";
				case "start_session":
					return "games/motza_magic/game_session.php";
				case "gamble_spin":
					return "games/motza_magic/spin_gamble.php";
				case "gamble_finish":
					return "games/motza_magic/spin_gamble_finish.php";
			}
			return null;
		}
		
		#region DataTypes
		/// <summary>
		/// Field names must match the server's JSON keys.
		/// </summary>
		[System.Serializable]
		public class MMSpinData : PMNetworkGame.SSSpinResponse.SSSpinData
		{
			public Dictionary<string, object> motza_subs;
			public Dictionary<string, object> motza_roses;
		}

		[System.Serializable]
		public class MMSpinResponse : PMNetworkGame.SSSpinResponse
		{
			public Dictionary<string, object> motza_subs;
			public Dictionary<string, object> motza_roses;
		}

		/* KingCat style */
		[System.Serializable]
		public class MMKingSpinResponse
		{
			public MMSpinData res;
		}

		[System.Serializable]
		public class MMKingSpinResponseSet
		{
			public Dictionary<string, MMSpinData> res;
		}
		#endregion
	}
}
