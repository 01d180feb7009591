/*
 * Adapts this game's spin replies into PMNetworkGame.SSSpinResponse objects that carry a
 * rumble_subs dictionary. Normal spins go through PostNormalSpinData with an RRKingSpinResponse,
 * which ExtractNormal unwraps. Feature spins go through PostMultiSpinData, which adds feature_id,
 * gets a setter and getter for featureSpinResponse, and picks each reelset's entry with
 * ExtractFeature. Both processing hooks validate the result, then feed rumble_subs into gameSubs.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using JSON = JsonFx.Json;
using GameDataDict = System.Collections.Generic.Dictionary<string, object>;
using GameData = System.Object;

namespace TALLALOR.RumbleRumbleSS
{
    public class GameNetwork : SubsGameNetwork
    {
        /// <summary>
        /// Touched only by the setter and getter lambdas passed to PostMultiSpinData.
        /// </summary>
        private RRKingSpinResponseSet featureSpinResponse = null;

        #region Extract methods
        private PMNetworkGame.SSSpinResponse ExtractFeature(RRKingSpinResponseSet sets, Reelset r)
        {
            // Keys are reelset indexes as strings: multiReelsetIndex 2 reads res["2"], and a
            // missing key throws KeyNotFoundException.
            RRSpinData data = sets.res[r.multiReelsetIndex.ToString()];
            
            // The reelset's data becomes res, and rumble_subs is copied up to the response itself,
            // where the processing hooks read it.
            RRSpinResponse converted = new RRSpinResponse
            {
                res = data,
                rumble_subs = data.rumble_subs
            };

            return converted;
        }

        private PMNetworkGame.SSSpinResponse ExtractNormal(RRKingSpinResponse res)
        {
            RRSpinResponse converted = new RRSpinResponse
            {
                res = res.res,
                rumble_subs = res.res.rumble_subs
            };

            return converted;
        }
        #endregion
        #region Network
        protected override IEnumerator PostSpinToServerSS(WWWForm form, Reelset r, Action<PMNetworkGame.SSSpinResponse> result)
        {
            yield return StartCoroutine(PostNormalSpinData<RRKingSpinResponse>(form, r, result, ExtractNormal));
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
               (RRKingSpinResponseSet value) => { featureSpinResponse = value; },
               () => { return featureSpinResponse; }
            ));
        }

        /// <summary>
        /// Maps a request name to its path under games/rumble_rumble/. Any other name, null
        /// included, returns null.
        /// </summary>
        public static string GameURLSS(string type)
        {
            switch (type)
            {
                case "spin":
                    return "games/rumble_rumble/spin.php";
                case "feature_spin":
                    return "games/rumble_rumble/feature_spin.php";
                case "awards":
                    return "games/rumble_rumble/get_awards.php";
                case "paytable":
                    return "games/rumble_rumble/paytable.php";
                case "start_session":
                    return "games/rumble_rumble/game_session.php";
                case "gamble_spin":
                    return "games/rumble_rumble/spin_gamble.php";
                case "gamble_finish":
                    return "games/rumble_rumble/spin_gamble_finish.php";
            }
           
            return null;
        }
        #endregion
        #region Process
        #region Feature
        protected override void CustomProcessFeatureSS(Reelset reelset, PMNetworkGame.SSSpinResponse result)
        {
            // A result of another type becomes null here, and that null goes on to
            // ValidateSubsData.
            RRSpinResponse res = result as RRSpinResponse;

            if (!ValidateSubsData(reelset, res))
            {
                return;
            }

            // Identical to the normal path below: subs are written into gameSubs only after
            // validation passes.
            ProcessSubsData(reelset, res.rumble_subs, gameSubs);
        }
        #endregion

        #region Normal
        protected override void CustomProcessNormalSS(Reelset reelset, PMNetworkGame.SSSpinResponse result)
        {
            RRSpinResponse res = result as RRSpinResponse;

            if (!ValidateSubsData(reelset, res))
            {
                return;
            }

            ProcessSubsData(reelset, res.rumble_subs, gameSubs);
        }
        #endregion

        #region Manually add feature
        /// <summary>
        /// Starts the Cn animation on the first active reelset, waits two seconds, then runs and
        /// waits for the base AddFeature. An empty reelset list throws on the index.
        /// </summary>
        public override IEnumerator AddFeature(Action onSuccess)
        {
            // 1st reelset ONLY
            Reelset r = PMSharedData.GetAllActiveReelsets()[0];
            r.AnimateSymbol(r.symbols.GetSymbolID("Cn"), -1, -1);
                
            yield return new WaitForSeconds(2);

            yield return StartCoroutine(base.AddFeature(onSuccess));
        }
        #endregion
        #endregion

        #region Classes
        public class RRSpinData : PMNetworkGame.SSSpinResponse.SSSpinData
        {
            public GameDataDict rumble_subs;
        }

        public class RRSpinResponse : PMNetworkGame.SSSpinResponse
        {
            public GameDataDict rumble_subs;
        }

        public class RRKingSpinResponse
        {
            /// <summary>
            /// Normal reply wrapper: one RRSpinData under res, unwrapped by ExtractNormal.
            /// </summary>
            public RRSpinData res;
        }

        public class RRKingSpinResponseSet
        {
            /// <summary>
            /// Feature reply: one RRSpinData per reelset, keyed by multiReelsetIndex as a string.
            /// </summary>
            public Dictionary<string, RRSpinData> res;
        }
        #endregion
    }
}
