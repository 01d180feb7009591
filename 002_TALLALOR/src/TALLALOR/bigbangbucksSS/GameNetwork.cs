/*
 * Adapts Big Bang Bucks spin replies to the shared spin response type and hands their bigbang_subs
 * data to the shared subs processing. A normal spin parses a single BBBKingSpinResponse, while a
 * feature spin parses a set of replies keyed by reelset index. Both paths rewrap the data as
 * BBBSpinResponse with bigbang_subs lifted to the top level. GameURLSS maps request kinds to
 * server script paths.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TALLALOR.bigbangbucksSS {
    
	public class GameNetwork : SubsGameNetwork {

		public class BBBSpinData : PMNetworkGame.SSSpinResponse.SSSpinData {
			public Dictionary<string, object> bigbang_subs = null;		// One or more bigbang substitution updates (if any). Each key contains the reel and symbol positions to be modified. Each value contains the new symbol ID.
		}

		public class BBBSpinResponse : PMNetworkGame.SSSpinResponse {
			public Dictionary<string, object> bigbang_subs = null;		// One or more bigbang substitution updates (if any). Each key contains the reel and symbol positions to be modified. Each value contains the new symbol ID.
		}

        public class BBBKingSpinResponse
        {
            public BBBSpinData res = null;
        }
        public class BBBKingSpinResponseSet
        {
            public Dictionary<string, BBBSpinData> res = null;
        }
        private BBBKingSpinResponseSet featureSpinResponse = null;
        private PMNetworkGame.SSSpinResponse ExtractFeature(BBBKingSpinResponseSet sets, Reelset r)
        {
            // Keys are the reelset's multiReelsetIndex as a string, so index 2 reads res["2"]. A
            // missing key throws KeyNotFoundException.
            BBBSpinData data = sets.res[r.multiReelsetIndex.ToString()];
            var res = new BBBSpinResponse()
            {
                res = data,
                bigbang_subs = data.bigbang_subs
            };
            return res;
        }

        private PMNetworkGame.SSSpinResponse ExtractNormal(BBBKingSpinResponse res)
        {
            // Copies bigbang_subs up from the inner data so both spin paths expose it in the same
            // place.
            var resfinal = new BBBSpinResponse()
            {
                res = res.res,
                bigbang_subs = res.res.bigbang_subs
            };
            return resfinal;
        }

        protected override System.Collections.IEnumerator PostSpinToServerSS(WWWForm form, Reelset r, System.Action<PMNetworkGame.SSSpinResponse> result) {
            yield return StartCoroutine(PostNormalSpinData<BBBKingSpinResponse>(form, r, result, ExtractNormal));
        }

        protected override System.Collections.IEnumerator PostFeatureSpinToServerSS(WWWForm form, Reelset r, System.Action<PMNetworkGame.SSSpinResponse> result)
        {
            // Adds feature_id to the request form. The last two lambdas let PostMultiSpinData
            // store the parsed set in featureSpinResponse and read it back.
            yield return StartCoroutine(PostMultiSpinData<BBBKingSpinResponseSet>(form, r, content => {
                content.AddField("feature_id", featureID);
            }, "feature_spin", result, ExtractFeature, value => { featureSpinResponse = value; }, () => { return featureSpinResponse; }));
		}

		protected override void CustomProcessFeatureSS(Reelset reelset, PMNetworkGame.SSSpinResponse result) {

			// A reply of any other type casts to null. ValidateSubsData decides whether to go on,
			// and processing stops when it returns false.
			BBBSpinResponse spinResult = result as BBBSpinResponse;
			if (!ValidateSubsData(reelset, spinResult))
				return;
			ProcessSubsData(reelset, spinResult.bigbang_subs, gameSubs);
		}

		protected override void CustomProcessNormalSS(Reelset reelset, PMNetworkGame.SSSpinResponse result) {

			BBBSpinResponse spinResult = result as BBBSpinResponse;
			if (!ValidateSubsData(reelset, spinResult))
				return;
			ProcessSubsData(reelset, spinResult.bigbang_subs, gameSubs);
		}
        /// <summary>
        /// Any type string not listed below returns null.
        /// </summary>
        public static string GameURLSS(string type)
        {
            switch (type)
            {
                case "spin":
                    return "games/big_bang_bucks/spin.php";
                case "feature_spin":
                    return "games/big_bang_bucks/feature_spin.php";
                case "awards":
                    return "games/big_bang_bucks/get_awards.php";
                case "paytable":
                    return "games/big_bang_bucks/paytable.php";
                case "start_session":
                    return "games/big_bang_bucks/game_session.php";
                case "gamble_spin":
                    return "games/big_bang_bucks/spin_gamble.php";
                case "gamble_finish":
                    return "games/big_bang_bucks/spin_gamble_finish.php";
            }
            return null;
        }
	}
}
