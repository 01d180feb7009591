/*
 * Adapts this game's spin replies into PMNetworkGame.SSSpinResponse objects carrying platinum_subs
 * and platinum_roses. Normal spins go through PostNormalSpinData with a PPKingSpinResponse, which
 * ExtractNormal unwraps. Feature spins go through PostMultiSpinData, which adds feature_id, gets a
 * setter and getter for featureSpinResponse, and picks each reelset's entry with ExtractFeature.
 * Feature processing writes subs into gameSubs and roses into roseSubs, while normal processing
 * writes only subs. Resuming an unfinished feature replays saved platinum_subs per reelset.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using JSON = JsonFx.Json;
using GameDataDict = System.Collections.Generic.Dictionary<string, object>;
using GameData = System.Object;

namespace TALLALOR.pureplatinumSS
{
    public class GameNetwork : WhopperGameNetwork
    {
        /// <summary>
        /// Touched only by the setter and getter lambdas passed to PostMultiSpinData.
        /// </summary>
        private PPKingSpinResponseSet featureSpinResponse = null;

        #region Extract methods
        private PMNetworkGame.SSSpinResponse ExtractFeature(PPKingSpinResponseSet sets, Reelset r)
        {
            // Keys are reelset indexes as strings: multiReelsetIndex 1 reads res["1"], and a
            // missing key throws KeyNotFoundException.
            PPSpinData data = sets.res[r.multiReelsetIndex.ToString()];
            
            // Both dictionaries are copied up from the reelset's data onto the response, where the
            // processing hooks read them.
            PPSpinResponse converted = new PPSpinResponse
            {
                res = data,
                platinum_subs = data.platinum_subs,
                platinum_roses = data.platinum_roses
            };

            return converted;
        }

        private PMNetworkGame.SSSpinResponse ExtractNormal(PPKingSpinResponse res)
        {
            PPSpinResponse converted = new PPSpinResponse
            {
                res = res.res,
                platinum_subs = res.res.platinum_subs,
                platinum_roses = res.res.platinum_roses
            };

            return converted;
        }
        #endregion
        #region Network
        protected override IEnumerator PostSpinToServerSS(WWWForm form, Reelset r, Action<PMNetworkGame.SSSpinResponse> result)
        {
            yield return StartCoroutine(PostNormalSpinData<PPKingSpinResponse>(form, r, result, ExtractNormal));
        }

        protected override IEnumerator PostFeatureSpinToServerSS(WWWForm form, Reelset r, Action<PMNetworkGame.SSSpinResponse> result)
        {
            yield return StartCoroutine(PostMultiSpinData
            (
                form,
                r,
                (content) => 
                {
                    // Adds the inherited featureID as the feature_id form field.
                    content.AddField("feature_id", featureID);
                },
                "feature_spin",
                result,
                ExtractFeature,
               (PPKingSpinResponseSet value) => { featureSpinResponse = value; },
               () => { return featureSpinResponse; }
            ));
        }

        /// <summary>
        /// Maps a request name to its path under games/pure_platinum/. Any other name, null
        /// included, returns null.
        /// </summary>
        public static string GameURLSS(string type)
        {
            switch (type)
            {
                case "spin":
                    return "games/pure_platinum/spin.php";
                case "feature_spin":
                    return "games/pure_platinum/feature_spin.php";
                case "awards":
                    return "games/pure_platinum/get_awards.php";
                case "paytable":
                    return "games/pure_platinum/paytable.php";
                case "start_session":
                    return "games/pure_platinum/game_session.php";
                case "gamble_spin":
                    return "games/pure_platinum/spin_gamble.php";
                case "gamble_finish":
                    return "games/pure_platinum/spin_gamble_finish.php";
            }
            return null;
        }
        #endregion
        #region Process
        protected override void CustomProcessFeatureSS(Reelset reelset, PMNetworkGame.SSSpinResponse result)
        {
            // A result of another type becomes null here, and that null goes on to
            // ValidateSubsData.
            PPSpinResponse res = result as PPSpinResponse;

            if (!ValidateSubsData(reelset, res))
            {
                return;
            }

            ProcessSubsData(reelset, res.platinum_subs, gameSubs);
            // Roses are applied only on feature spins, into roseSubs, after the subs.
            ProcessSubsData(reelset, res.platinum_roses, roseSubs);
        }

        protected override void CustomProcessNormalSS(Reelset reelset, PMNetworkGame.SSSpinResponse result)
        {
            PPSpinResponse res = result as PPSpinResponse;

            if (!ValidateSubsData(reelset, res))
            {
                return;
            }

            // Normal spins ignore platinum_roses even when the reply carries them.
            ProcessSubsData(reelset, res.platinum_subs, gameSubs);
        }

        protected override void CustomResumeFeature()
        {
            if (unfinishedFeature.ContainsKey("platinum_subs"))
            {
                GameDataDict subs = unfinishedFeature["platinum_subs"] as GameDataDict;

                // A saved value that is not a Dictionary<string, object> becomes null, and the
                // resume stops.
                if (subs == null)
                {
                    return;
                }

                List<Reelset> reelsets = PMSharedData.GetAllReelsets();
                foreach (Reelset r in reelsets)
                {
                    // Example: saved platinum_subs of {"0": {...}, "2": {...}} with reelsets
                    // indexed 0, 1 and 2 updates reelsets 0 and 2 and leaves 1 alone.
                    if (subs.ContainsKey(r.multiReelsetIndex.ToString()))
                    {
                        // A per-reelset entry of another type becomes null before reaching
                        // ProcessSubsData.
                        GameDataDict value = subs[r.multiReelsetIndex.ToString()] as GameDataDict;
                        ProcessSubsData(r, value, gameSubs);
                    }
                }
            }
        }
        #endregion

        #region Classes
        public class PPSpinData : PMNetworkGame.SSSpinResponse.SSSpinData
        {
            public GameDataDict platinum_subs;
            public GameDataDict platinum_roses; 
        }

        public class PPSpinResponse : PMNetworkGame.SSSpinResponse
        {
            public GameDataDict platinum_subs;
            public GameDataDict platinum_roses; 
        }

        public class PPKingSpinResponse
        {
            public PPSpinData res;
        }

        public class PPKingSpinResponseSet
        {
            /// <summary>
            /// Feature reply: one PPSpinData per reelset, keyed by multiReelsetIndex as a string.
            /// </summary>
            public Dictionary<string, PPSpinData> res;
        }
        #endregion
    }
}
