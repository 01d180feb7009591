/*
 * Connects the king cat slot to its server. Normal spins return one result and free-game spins
 * return one result per reelset keyed by multiReelsetIndex; each is wrapped as a KCSpinResponse
 * carrying its cat_subs data. After validation, both normal and feature processing pass cat_subs
 * to ProcessSubsData with gameSubs. Unlike the flying horse network, it has no sub feature, sends
 * every feature spin to feature_spin with featureID, and does not override ProcessSpinResponseSS.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

namespace TALLALOR.kingcatSS
{
	// Network setup
	public class GameNetwork : SubsGameNetwork
	{
		#region OVERRIDE_VARIABLES

		/// <summary>
		/// Last per-reelset result set, stored and read back only through the callbacks given to
		/// PostMultiSpinData.
		/// </summary>
		private KCKingSpinResponseSet featureSpinResponse = null;

		#endregion //OVERRIDE_VARIABLES


		#region GAME_SPECIFIC_JSON_OBJECTS

		public class KCSpinData : SSSpinResponse.SSSpinData
		{
			public Dictionary<string, object> cat_subs;
		}

		public class KCSpinResponse : SSSpinResponse 
		{ 
			public Dictionary<string, object> cat_subs;
		}


		public class KCKingSpinResponse
		{ 
			public KCSpinData res;
		}

		public class KCKingSpinResponseSet
		{
			public Dictionary<string, KCSpinData> res;
		}

		#endregion //GAME_SPECIFIC_JSON_OBJECTS

		/// EXTRACT KING SPIN RESPONSE
		/// - - - - - - - - -

		#region EXTRACT_KING_SPIN_RESPONSE

		protected override IEnumerator PostSpinToServerSS (WWWForm form, Reelset r, System.Action<SSSpinResponse> result)
		{
			yield return StartCoroutine(PostNormalSpinData<KCKingSpinResponse>(form,
				 r, result, ExtractNormal));
		}

		protected override IEnumerator PostFeatureSpinToServerSS (WWWForm form, Reelset r, System.Action<SSSpinResponse> result)
		{	// Extract cats set for free games receive
			// The stored set lets ExtractFeature pick out each reelset's entry by its index.
			yield return StartCoroutine(PostMultiSpinData<KCKingSpinResponseSet>(form,
				r, (WWWForm content) =>
				{ 
					content.AddField("feature_id", featureID); 
				}, "feature_spin", result, ExtractFeature, 
				(KCKingSpinResponseSet value) =>
			{
				featureSpinResponse = value;
			}, () =>
			{
				return featureSpinResponse;
			}));
		}

		#endregion //EXTRACT_KING_SPIN_RESPONSE


		/// PROCESS KING SPIN RESPONSE
		/// - - - - - - - - -

		#region PROCESS_KING_SPIN_RESPONSE

		protected override void CustomProcessFeatureSS (Reelset reelset, SSSpinResponse result)
		{
			// Returns without processing when ValidateSubsData fails; the steps match
			// CustomProcessNormalSS.
			KCSpinResponse res = result as KCSpinResponse;
			// Post validation test
			if (!ValidateSubsData(reelset, res)) return;

			// Process subs data from server
			ProcessSubsData(reelset, res.cat_subs, gameSubs);
		}

		protected override void CustomProcessNormalSS (Reelset reelset, SSSpinResponse result)
		{
			KCSpinResponse res = result as KCSpinResponse;
			// Post validation test
			if (!ValidateSubsData(reelset, res)) return;
			
			// Process subs data from server
			ProcessSubsData(reelset, res.cat_subs, gameSubs);
		}

		#endregion //PROCESS_KING_SPIN_RESPONSE
		

		#region UTILITY_METHODS

		private SSSpinResponse ExtractFeature(KCKingSpinResponseSet sets, Reelset r)
		{
			// Reelset index 1 reads key "1"; a missing key throws KeyNotFoundException.
			KCSpinData data = sets.res[r.multiReelsetIndex.ToString()];
			return new KCSpinResponse
			{
				res = data,
				cat_subs = data.cat_subs,
			};
		}

		/// <summary>
		/// Wraps the single normal-spin result and carries its cat_subs along for
		/// CustomProcessNormalSS.
		/// </summary>
		private SSSpinResponse ExtractNormal(KCKingSpinResponse res)
		{
			return new KCSpinResponse
			{
				res = res.res, 
				cat_subs = res.res.cat_subs
			};
		}

		/// GAME YIELDS
		/// - - - - - - - - -

		#region GAME_YIELDS

		public static string GameURLSS(string type)
		{
			// Maps a request type to its server path; unknown types, including sub_feature_spin,
			// return null.
			switch (type)
			{
			case "spin": return "games/king_cat/spin.php";
			case "feature_spin": return "games/king_cat/feature_spin.php";
			case "awards": return "games/king_cat/get_awards.php";
			case "paytable": return "games/king_cat/paytable.php";
			case "start_session": return "games/king_cat/game_session.php";
			case "gamble_spin": return "games/king_cat/spin_gamble.php";
			case "gamble_finish": return "games/king_cat/spin_gamble_finish.php";
			}
			return null;
		}

		#endregion //GAME_YIELDS
		
		#endregion //UTILITY_METHODS
	}
}
