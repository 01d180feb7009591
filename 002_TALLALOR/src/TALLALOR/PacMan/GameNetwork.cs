/*
 * Connects the PacMan slot game to its server. Spin and feature-spin posts go through the base
 * network class, and ExtractData turns each raw reply into a PMSpinResponse whose pacman_subs and
 * pacman_spin the CustomProcess overrides then apply. Feature-start values are copied into
 * PacmanFeature statics, either from the first feature spin or from a resumed unfinished feature.
 * Jackpot and prize claims post forms keyed by feature and session ids. Session start caches
 * feature paylines in a static field, and the component sets the jackpot-ignore flag for as long
 * as it lives.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using TALLALOR.PacMan;

namespace TALLALOR.PacMan
{
    public class GameNetwork : SubsSingleGameNetwork
    {
        #region session_data
        /// <summary>
        /// Session payload extended with the paylines used during the feature; StartGameSessionSS
        /// copies them into the static feature_paylines.
        /// </summary>
        public class PMSessionData : PMNetwork.SSSessionData
        {
            public PMNetwork.PaylineData feature_paylines;
        }
        public class PMSessionResponse : PMNetwork.SSSessionResponse<PMSessionData>
        {

        }
        #endregion
        #region pacman_values
        /// <summary>
        /// Latest spin string from the server, overwritten by every normal or feature spin that
        /// passes validation.
        /// </summary>
        public string pacman_spin;
        #endregion
        #region result_data
        /// <summary>
        /// Reply type handed to the base class and later cast back in the CustomProcess methods; it
        /// repeats pacman_subs and pacman_spin at top level so they can be read without going
        /// through res.
        /// </summary>
        public class PMSpinResponse : PMNetworkGame.SSSpinResponse
        {
            public Dictionary<string, object> pacman_subs;
            public string pacman_spin;
        }
        #region comment
        public class PMSpinData : PMNetworkGame.SSSpinResponse.SSSpinData
        {
            public Dictionary<string, object> pacman_subs;
            public string pacman_spin;

        }
        #endregion
        /// <summary>
        /// Deserialization target for the spin endpoints: the server's JSON wraps the spin data
        /// under a single res member.
        /// </summary>
        public class PMKingSpinResponse
        {
            public GameNetwork.PMSpinData res;
        }
        #endregion

        private PMNetworkGame.SSSpinResponse ExtractData(GameNetwork.PMKingSpinResponse res) // called by PostNormalSpinData and PostFeatureSpinData to extract data from server json output
        {
            return new GameNetwork.PMSpinResponse()
            {
                res = res.res,
                pacman_subs = res.res.pacman_subs,
                pacman_spin = res.res.pacman_spin
            };
        }

#region server_output
        public class CollectResponse
        {

        }
#endregion


#region server_processors_SS
        protected override IEnumerator PostSpinToServerSS(WWWForm form, Reelset r, Action<PMNetworkGame.SSSpinResponse> result)
        {
            yield return StartCoroutine(PostNormalSpinData<PMKingSpinResponse>(form, r, result, ExtractData));
        }
        protected override IEnumerator PostFeatureSpinToServerSS(WWWForm form, Reelset r, Action<PMNetworkGame.SSSpinResponse> result)
        {
            yield return StartCoroutine(PostFeatureSpinData<PMKingSpinResponse>(form, r, result, ExtractData));
        }
        protected override void CustomProcessFeatureSS(Reelset reelset, PMNetworkGame.SSSpinResponse result)
        {
            // The as cast yields null for any other response type, so the validation below sees
            // either a PMSpinResponse or null before anything else is used.
            PMSpinResponse customResult = result as PMSpinResponse;
            if (!ValidateSubsData(reelset, customResult)) return;

            ProcessSubsData(reelset, customResult.pacman_subs);
            pacman_spin = customResult.pacman_spin;

            // Feature parameters are read only when spins_done is zero, that is on the first
            // feature spin, and later spins keep those values; for example spins_done "3" skips
            // this block.
            if (int.Parse((result.res.feature["spins_done"] as string)) == 0)
            {
                PacmanFeature.jackpot = (result.res.feature["jackpot"] as string).ToUpper();
                PacmanFeature.extraspins = int.Parse((result.res.feature["extraspins"] as string));
                PacmanFeature.prize = int.Parse((result.res.feature["prize"] as string));
                PacmanFeature.idx = int.Parse((result.res.feature["idx"] as string));
            }
        }
        protected override void CustomProcessNormalSS(Reelset reelset, PMNetworkGame.SSSpinResponse result)
        {
            PMSpinResponse customResult = result as PMSpinResponse;
            if (!ValidateSubsData(reelset, customResult)) return;

            ProcessSubsData(reelset, customResult.pacman_subs);
            pacman_spin = customResult.pacman_spin;
        }
        protected override void CustomResumeFeature()
        {
            base.CustomResumeFeature();
            // Resume reads the same four fields from the unfinished feature after the base resume
            // runs, but compares spins_done as the literal string "0" rather than parsing it.
            if ((PMNetworkGame.unfinishedFeature["spins_done"] as string) == "0")
            {
                PacmanFeature.jackpot = (PMNetworkGame.unfinishedFeature["jackpot"] as string).ToUpper();
                PacmanFeature.extraspins = int.Parse((PMNetworkGame.unfinishedFeature["extraspins"] as string));
                PacmanFeature.prize = int.Parse((PMNetworkGame.unfinishedFeature["prize"] as string));
                PacmanFeature.idx = int.Parse((PMNetworkGame.unfinishedFeature["idx"] as string));
            }
        }
        public IEnumerator ClaimJackpot()
        {
            GameNetwork.CollectResponse result = null;
            WWWForm form = new WWWForm();
            // The type field tells a jackpot claim from a prize claim, while feature_id and
            // game_session_id tie the claim to the current feature and session.
            form.AddField("type", "jackpot");
            form.AddField("feature_id", featureID);
            form.AddField("game_session_id", PMNetworkGame.sessionID);

            yield return StartCoroutine(PMNetwork.Instance.TalkToServer<CollectResponse>(PMNetworkGame.GetGameURL("jackpot"), form, null, delegate (CollectResponse value)
            {
                result = value;
            }));
        }
        public IEnumerator ClaimPrize()
        {
            GameNetwork.CollectResponse result = null;
            WWWForm form = new WWWForm();
            form.AddField("type", "prize");
            form.AddField("feature_id", featureID);
            form.AddField("game_session_id", PMNetworkGame.sessionID);

            yield return StartCoroutine(PMNetwork.Instance.TalkToServer<CollectResponse>(PMNetworkGame.GetGameURL("prize"), form, null, delegate (CollectResponse value)
            {
                result = value;
            }));
        }

        #region session_processors
        /// <summary>
        /// Static, so the caller supplies the PMNetwork whose coroutine runner performs the
        /// request; the result callback stores the session's feature paylines.
        /// </summary>
        public static IEnumerator StartGameSessionSS(PMNetwork netObj, string gameShortName, Action onSuccess = null, Action<string> onFailure = null)
        {
            yield return netObj.StartCoroutine(netObj.BaseStartGameSessionSS<PMSessionData, PMSessionResponse>(gameShortName, (result) =>
            {
                feature_paylines = result.res.feature_paylines;
            }, onSuccess, onFailure));
        }

        #endregion
        /// <summary>
        /// Shared by all instances and replaced on each session start.
        /// </summary>
        public static PMNetwork.PaylineData feature_paylines;

        #region url
        public static string GameURLSS(string type)
        {
            // Maps a request kind to a relative server path; jackpot and prize share one endpoint,
            // and any unlisted kind returns null.
            switch (type)
            {
                case "spin":
                    return "games/pacman/spin.php";
                case "feature_spin":
                    return "games/pacman/feature_spin.php";
                case "awards":
                    return "games/pacman/get_awards.php";
                case "paytable":
                    return "games/pacman/paytable.php";
                case "start_session":
                    return "games/pacman/game_session.php";
                case "gamble_spin":
                    return "games/pacman/spin_gamble.php";
                case "gamble_finish":
                    return "games/pacman/spin_gamble_finish.php";
                case "jackpot":
                    return "games/pacman/collect.php";
                case "prize":
                    return "games/pacman/collect.php";
            }
            return null;
        }
        #endregion
        #endregion

        #region Working memory
        private static Dictionary<string, int> wm;
        #endregion

        override protected void Awake()
        {
            // Set before base.Awake and cleared in OnDestroy, so the flag stays true for this
            // component's lifetime.
            PMJackpotWon.ignoreGameJackpots = true;
            base.Awake();
        }
        override public void OnDestroy()
        {
            PMJackpotWon.ignoreGameJackpots = false;
            base.OnDestroy();
        }
    }
}
