/*
 * Adapts this game's spin replies into PMNetworkGame.SSSpinResponse objects carrying a wild_subs
 * dictionary. Normal spins go through PostNormalSpinData with an MGKingSpinResponse, which
 * ExtractNormal unwraps. Feature spins go through PostMultiSpinData, which adds feature_id, gets a
 * setter and getter for featureSpinResponse, and picks each reelset's entry with ExtractFeature.
 * Both processing hooks send wild_subs into gameSubs, and resuming an unfinished feature replays
 * saved wild_subs per reelset.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using JSON = JsonFx.Json;
using GameDataDict = System.Collections.Generic.Dictionary<string, object>;
using GameData = System.Object;

namespace TALLALOR.wildfirerichesSS
{
    public class GameNetwork : WhopperGameNetwork
    {
        /// <summary>
        /// Touched only by the setter and getter lambdas passed to PostMultiSpinData.
        /// </summary>
        private MGKingSpinResponseSet featureSpinResponse = null;

        #region Extract methods
        private PMNetworkGame.SSSpinResponse ExtractFeature(MGKingSpinResponseSet sets, Reelset r)
        {
            // Keys are reelset indexes as strings: multiReelsetIndex 1 reads res["1"], and a
            // missing key throws KeyNotFoundException.
            MGSpinData data = sets.res[r.multiReelsetIndex.ToString()];
            
            // The reelset's data becomes res, and wild_subs is copied up to the response, where
            // the processing hooks read it.
            MGSpinResponse converted = new MGSpinResponse
            {
                res = data,
                wild_subs = data.wild_subs
            };

            return converted;
        }

        private PMNetworkGame.SSSpinResponse ExtractNormal(MGKingSpinResponse res)
        {
            // A normal reply has a single data block under res, and a null res throws here.
            MGSpinResponse converted = new MGSpinResponse
            {
                res = res.res,
                wild_subs = res.res.wild_subs
            };

            return converted;
        }
        #endregion
        #region Network
        protected override IEnumerator PostSpinToServerSS(WWWForm form, Reelset r, Action<PMNetworkGame.SSSpinResponse> result)
        {
            yield return StartCoroutine(PostNormalSpinData<MGKingSpinResponse>(form, r, result, ExtractNormal));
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
               (MGKingSpinResponseSet value) => { featureSpinResponse = value; },
               () => { return featureSpinResponse; }
            ));
        }

        /// <summary>
        /// Maps a request name to its path under games/wild_fire_riches/. Any other name, null
        /// included, returns null.
        /// </summary>
        public static string GameURLSS(string type)
        {
            switch (type)
            {
                case "spin":
                    return "games/wild_fire_riches/spin.php";
                case "feature_spin":
                    return "games/wild_fire_riches/feature_spin.php";
                case "awards":
                    return "games/wild_fire_riches/get_awards.php";
                case "paytable":
                    return "games/wild_fire_riches/paytable.php";
                case "start_session":
                    return "games/wild_fire_riches/game_session.php";
                case "gamble_spin":
                    return "games/wild_fire_riches/spin_gamble.php";
                case "gamble_finish":
                    return "games/wild_fire_riches/spin_gamble_finish.php";
            }
            return null;
        }
        #endregion
        #region Process
        protected override void CustomProcessFeatureSS(Reelset reelset, PMNetworkGame.SSSpinResponse result)
        {
            // A result of another type becomes null here, and that null goes on to
            // ValidateSubsData.
            MGSpinResponse res = result as MGSpinResponse;

            if (!ValidateSubsData(reelset, res))
            {
                return;
            }

            ProcessSubsData(reelset, res.wild_subs, gameSubs);
        }

        protected override void CustomProcessNormalSS(Reelset reelset, PMNetworkGame.SSSpinResponse result)
        {
            MGSpinResponse res = result as MGSpinResponse;

            if (!ValidateSubsData(reelset, res))
            {
                return;
            }

            // Same handling as feature spins: only validated replies reach gameSubs.
            ProcessSubsData(reelset, res.wild_subs, gameSubs);
        }

        protected override void CustomResumeFeature()
        {
            if (unfinishedFeature.ContainsKey("wild_subs"))
            {
                GameDataDict subs = unfinishedFeature["wild_subs"] as GameDataDict;

                // A saved value that is not a Dictionary<string, object> becomes null, and the
                // resume stops.
                if (subs == null)
                {
                    return;
                }

                List<Reelset> reelsets = PMSharedData.GetAllReelsets();
                foreach (Reelset r in reelsets)
                {
                    // Example: saved wild_subs of {"0": {...}, "2": {...}} with reelsets indexed
                    // 0, 1 and 2 updates reelsets 0 and 2 and leaves 1 alone.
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
        public class MGSpinData : PMNetworkGame.SSSpinResponse.SSSpinData
        {
            public GameDataDict wild_subs;
        }

        public class MGSpinResponse : PMNetworkGame.SSSpinResponse
        {
            public GameDataDict wild_subs;
        }

        public class MGKingSpinResponse
        {
            public MGSpinData res;
        }

        public class MGKingSpinResponseSet
        {
            public Dictionary<string, MGSpinData> res;
        }
        #endregion
    }
}
