/*
 * Connects the flying horse slot to its server. It posts normal, free-game and sub-feature
 * (respin) spins, turns each reply into an FHSpinResponse and applies it to a reelset. Feature and
 * sub-feature replies hold one result per reelset, keyed by multiReelsetIndex; normal replies hold
 * a single result. ProcessSpinResponseSS keeps both feature counters, sums them into
 * PMSharedData.freeGames, and sets the sub-feature state that picks the endpoint for the next
 * feature spin. A session start stores any unfinished sub feature in a static field, which
 * ResumeUnfinishedFeatureSS and CustomResumeFeature later read to restore counters, ids and
 * starting reels.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

namespace TALLALOR.flyinghorseSS
{
	// Network setup
	public class GameNetwork : SubsGameNetwork
	{
		#region OVERRIDE_VARIABLES

		/// <summary>
		/// Last per-reelset result set, written and read back only through the two callbacks handed
		/// to PostMultiSpinData.
		/// </summary>
		private FHKingSpinResponseSet featureSpinResponse = null;
		/// <summary>
		/// True while a sub feature is unfinished; it makes PostFeatureSpinToServerSS send
		/// sub_feature_spin instead of feature_spin.
		/// </summary>
		public bool subFeatureActive = false;
		/// <summary>
		/// Set to 1 when the sub feature's trigger "0" is true and to 3 otherwise.
		/// </summary>
		public int subFeatureTrigger = 0;
		/// <summary>
		/// Sent as feature_id on sub_feature_spin requests, and cleared once the server marks the
		/// sub feature completed.
		/// </summary>
		private string subFeatureID = null;

		/// <summary>
		/// Static because the static StartGameSessionSS callback writes it; it holds the session's
		/// unfinished sub feature until a resume reads it.
		/// </summary>
		private static SSFeatureData unfinishedSubFeature = null;
		/// <summary>
		/// The two kinds of feature are counted apart, so PMSharedData.freeGames can be rebuilt as
		/// their sum after either one changes.
		/// </summary>
		private int normalFreeGames = 0, respinFreeGames = 0;

		#endregion //OVERRIDE_VARIABLES


		#region GAME_SPECIFIC_JSON_OBJECTS

		// Game Specific
		public class FHSessionData : SSSessionData
		{
			/// <summary>
			/// Unfinished sub feature from the session start, copied into unfinishedSubFeature.
			/// </summary>
			public SSFeatureData unfinished_sub_feature;
		}

		public class FHSessionResponse : SSSessionResponse<FHSessionData> { }


		public class FHSpinData : SSSpinResponse.SSSpinData
		{
			public Dictionary<string, object> flying_subs;
            public SSFeatureData sub_feature;
		}

		public class FHSpinResponse : SSSpinResponse 
		{ 
			public Dictionary<string, object> flying_subs;
            public SSFeatureData sub_feature;
		}


		public class FHKingSpinResponse
		{ 
			public FHSpinData res;
		}

		/// <summary>
		/// Feature-spin reply with one FHSpinData per reelset, keyed by the reelset's
		/// multiReelsetIndex as a string.
		/// </summary>
		public class FHKingSpinResponseSet
		{
			public Dictionary<string, FHSpinData> res;
		}

		#endregion //GAME_SPECIFIC_JSON_OBJECTS

		/// EXTRACT KING SPIN RESPONSE
		/// - - - - - - - - -

		#region EXTRACT_KING_SPIN_RESPONSE

		protected override IEnumerator PostSpinToServerSS(WWWForm form, Reelset r, System.Action<SSSpinResponse> result)
		{
			// A normal spin gets a single result, which ExtractNormal wraps.
			yield return StartCoroutine(PostNormalSpinData<FHKingSpinResponse>(form,
				 r, result, ExtractNormal));
		}

		protected override IEnumerator PostFeatureSpinToServerSS(WWWForm form, Reelset r, System.Action<SSSpinResponse> result)
		{
			// Both branches share the same cache and extractor and differ only in the endpoint and
			// in which feature id is sent.
			if (subFeatureActive)
			{	// Extract extra flying horses set for this respin receive
				yield return StartCoroutine(PostMultiSpinData<FHKingSpinResponseSet>(form,
					r, (WWWForm content) =>
					{ 
						content.AddField("feature_id", subFeatureID); 
					}, "sub_feature_spin", result, ExtractFeature, 
					(FHKingSpinResponseSet value) =>
				{
					featureSpinResponse = value;
				}, () =>
				{
					return featureSpinResponse;
				}));
			}
			else
			{	// Extract flying horses set for free games receive
				yield return StartCoroutine(PostMultiSpinData<FHKingSpinResponseSet>(form,
					r, (WWWForm content) =>
					{ 
						content.AddField("feature_id", featureID); 
					}, "feature_spin", result, ExtractFeature, 
					(FHKingSpinResponseSet value) =>
				{
					featureSpinResponse = value;
				}, () =>
				{
					return featureSpinResponse;
				}));
			}
		}

		/// PROCESS KING SPIN RESPONSE
		/// - - - - - - - - -

		protected override void ProcessSpinResponseSS (Reelset reelset, SSSpinResponse result)
		{
			// Null when result is not an FHSpinResponse; the sub-feature checks below are then
			// skipped.
			FHSpinResponse res = result as FHSpinResponse;

			PMSharedData.spinID = reelset.currentSpinID = result.res.spin_id;
			if (result.res.unfinished_gamble != null)
			{
				PMSharedData.finishPreviousSpinGamble = result.res.unfinished_gamble.spin_id;
			}
			else
			{
				PMSharedData.finishPreviousSpinGamble = null;
			}

			// Check if feature is triggered
			if (result.res.feature != null)
			{
				featureID = result.res.feature["feature_id"] as string;
				// int.Parse throws if spins_left is missing or is not a numeric string.
				normalFreeGames = int.Parse(result.res.feature["spins_left"] as string);
				CustomProcessFeatureSS(reelset, result);
			}

			// Check if sub feature is triggered
			if (res != null && res.sub_feature != null)
			{
				if ((bool)res.sub_feature["completed"])
				{
					subFeatureActive = false;
					subFeatureID = null;
				}
				else
				{
					subFeatureActive = true;
					subFeatureID = res.sub_feature["feature_id"] as string;
					subFeatureTrigger = (bool)((res.sub_feature["triggers"] as Dictionary<string, object>)["0"]) ? 1 : 3;
				}

				// Updated whether or not the sub feature completed.
				respinFreeGames = int.Parse(res.sub_feature["spins_left"] as string);
				// Skips this call when the reply also had a feature, so feature processing runs
				// only once.
				if (result.res.feature == null)
					CustomProcessFeatureSS(reelset, result);
			}

			// Example: a feature spins_left of "5" and a sub-feature spins_left of "3" give 8 free
			// games.
			PMSharedData.freeGames = normalFreeGames + respinFreeGames;

			// Check if normal is triggered
			if ((res == null || res.sub_feature == null) && result.res.feature == null)
			{
				PMSharedData.playerWin.Value = 0;
				PMSharedData.freeGames = 0;
				CustomProcessNormalSS(reelset, result);
			}

			// Apply pending win
			PMSharedData.pendingWinSS = 0;

			// Apply spin results
			reelset.nextSpinStops = result.res.stop_stops;
			// The same reel ids are also kept as PMSharedData.pendingReels.
			reelset.reelIDs = PMSharedData.pendingReels = result.res.stop_reels;
			reelset.currentWin = result.res.paytable_win;
			reelset.currentPaylineMatches = result.res.matches;

			// If server bets exist overwrites current bets
			if (!string.IsNullOrEmpty(result.res.valid_line_bets))
			{
				// A non-empty valid_line_bets string replaces the stored server bets, and
				// PlayerBetLines then refreshes from it.
				PlayerBetLines.server_bets = result.res.valid_line_bets;
				PMComponent.GetInstance<PlayerBetLines>(true, true).UpdateFromServer();
			}
		}

		/// <summary>
		/// Returns without processing when ValidateSubsData fails; the steps match
		/// CustomProcessNormalSS.
		/// </summary>
		protected override void CustomProcessFeatureSS(Reelset reelset, SSSpinResponse result)
		{
			FHSpinResponse res = result as FHSpinResponse;
			// Post validation test
			if (!ValidateSubsData(reelset, res)) return;

			// Process subs data from server
			ProcessSubsData(reelset, res.flying_subs, gameSubs);
		}

		protected override void CustomProcessNormalSS (Reelset reelset, SSSpinResponse result)
		{	// get subdata key related to a reelset
			FHSpinResponse res = result as FHSpinResponse;

			// Post validation test
			if (!ValidateSubsData(reelset, res)) return;

			// Process subs data from server
			ProcessSubsData(reelset, res.flying_subs, gameSubs);
		}

		#endregion //EXTRACT_KING_SPIN_RESPONSE
		

		#region UTILITY_METHODS

		/// <summary>
		/// Picks this reelset's entry from the shared set; reelset index 2 reads key "2", and a
		/// missing key throws KeyNotFoundException.
		/// </summary>
		private SSSpinResponse ExtractFeature(FHKingSpinResponseSet sets, Reelset r)
		{
			FHSpinData data = sets.res[r.multiReelsetIndex.ToString()];
			return new FHSpinResponse
			{
				res = data,
				flying_subs = data.flying_subs,
                sub_feature = data.sub_feature
			};
		}

		/// <summary>
		/// Leaves sub_feature null, so ProcessSpinResponseSS never sees a sub feature on a normal
		/// spin.
		/// </summary>
		private SSSpinResponse ExtractNormal(FHKingSpinResponse res)
		{
			return new FHSpinResponse
			{
				res = res.res, 
				flying_subs = res.res.flying_subs
			};
		}

		/// SAVED FEATURE
		/// - - - - - - - - -

		#region SAVED_FEATURE

		protected override void CustomResumeFeature()
		{
			// Starts from the free-game count already in PMSharedData; the sub feature's
			// spins_left is added to it at the end.
			normalFreeGames = PMSharedData.freeGames;

			if (unfinishedSubFeature != null)
			{
				respinFreeGames = int.Parse(unfinishedSubFeature["spins_left"] as string);
				subFeatureActive = true;
				subFeatureID = unfinishedSubFeature["feature_id"] as string;
				subFeatureTrigger = (bool)((unfinishedSubFeature["triggers"] as Dictionary<string, object>)["0"]) ? 1 : 3;

				if (unfinishedSubFeature.ContainsKey("start_reels"))
				{
					List<Reelset> reelsets = PMSharedData.GetAllReelsets();
					Dictionary<string, object> reels = unfinishedSubFeature["start_reels"] as Dictionary<string, object>;
					Dictionary<string, object> stops = unfinishedSubFeature["start_stops"] as Dictionary<string, object>;

					foreach (Reelset reelset in reelsets)
					{
						string index = reelset.multiReelsetIndex.ToString();
						// A reelset whose index has no start_reels entry keeps its current reels;
						// its stops are read with the same key.
						if (!reels.ContainsKey(index )) continue;

						reelset.reelIDs = reels[index] as string;
						reelset.currentSpinStops = stops[index] as string;
					}
				}
			}

			PMSharedData.freeGames = normalFreeGames + respinFreeGames;
		}

		public override void ResumeUnfinishedFeatureSS ()
		{
			// Nothing is resumed when offline or when the session reported neither kind of
			// unfinished feature.
			if ((unfinishedFeature == null && unfinishedSubFeature == null) ||
			    !online) return;

			PMSharedData.winMultiplier = 1;

			// Normal rounds data
			if (unfinishedFeature != null)
			{
				featureID = unfinishedFeature["feature_id"] as string;
				// Restores each reelset's starting reels and stops, keyed by multiReelsetIndex as
				// in the sub-feature resume.
				if (unfinishedFeature.ContainsKey("start_reels"))
				{
					List<Reelset> reelsets = PMSharedData.GetAllReelsets();
					Dictionary<string, object> reels = unfinishedFeature["start_reels"] as Dictionary<string, object>;
					Dictionary<string, object> stops = unfinishedFeature["start_stops"] as Dictionary<string, object>;

					foreach (Reelset reelset in reelsets)
					{
						string index = reelset.multiReelsetIndex.ToString();
						if (!reels.ContainsKey(index)) continue;
						
						reelset.reelIDs = reels[index] as string;
						reelset.currentSpinStops = stops[index] as string;
					}
				}
			}

			// Runs after the feature's reels are applied, so sub-feature start reels override them
			// for any index found in both.
			CustomResumeFeature();
		}

		#endregion //SAVED_FEATURE


		#region GAME_YIELDS

		public static IEnumerator StartGameSessionSS(PMNetwork netObj, string gameShortName, System.Action onSuccess = null, System.Action<string> onFailure = null)
		{
			// The base session start parses FHSessionData, so the extra unfinished_sub_feature
			// field is kept here.
			yield return netObj.StartCoroutine(netObj.BaseStartGameSessionSS<FHSessionData, FHSessionResponse>(gameShortName, (result) =>
			{
				unfinishedSubFeature = result.res.unfinished_sub_feature;
			}, onSuccess, onFailure));
		}


		/// <summary>
		/// Maps a request type to its server path; an unknown type returns null.
		/// </summary>
		public static string GameURLSS(string type)
		{
			switch (type)
			{
			case "spin": return "games/flying_horse/spin.php";
			case "feature_spin": return "games/flying_horse/feature_spin.php";
			case "sub_feature_spin": return "games/flying_horse/sub_feature_spin.php";
			case "awards": return "games/flying_horse/get_awards.php";
			case "paytable": return "games/flying_horse/paytable.php";
			case "start_session": return "games/flying_horse/game_session.php";
			case "gamble_spin": return "games/flying_horse/spin_gamble.php";
			case "gamble_finish": return "games/flying_horse/spin_gamble_finish.php";
			}
			return null;
		}

		#endregion //GAME_YIELDS
		
		#endregion //UTILITY_METHODS
	}
}
