/*
 * Runs a slot game's exchange with the game server from a Unity component: starting a session,
 * downloading the paytable and reel strips, posting spins and gambles, fetching and claiming
 * awards, and sending keep-alive ticks. Start calls Initialize, which runs optional custom setup,
 * then either loads awards and friends or checks the player. After that it launches the
 * NetworkTick and UserRefresh loops and clears isInitializing, so FixedUpdate begins processing
 * messages and events. Session state sits in static fields filled by StartGameSession and read by
 * the spin and gamble calls, most of which stop early when no session exists. When offline,
 * RegisterSpinData and UpdateBalance change the balance locally and store it in player prefs
 * instead of calling the server.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using JsonFx.Json;

public class PMNetworkGame : PMNetworkPlayer
{
    /// <summary>
    /// Static, so the session is shared by every instance. Null means no session: RegisterSpinData,
    /// GambleWin, GetSpinDataSS, GambleFinishSS and GambleWinSS check it before posting, and
    /// ResetSession sets it back to null.
    /// </summary>
    protected static string sessionID = null;

    /// <summary>
    /// isInitializing stays true until Initialize reaches its end and blocks message processing in
    /// FixedUpdate. canTick gates both periodic loops; Awake sets it false and Initialize turns it
    /// back on. With hasContent false, Initialize returns at once.
    /// </summary>
    public bool isInitializing = true, canTick = true, hasContent = true;

    /// <summary>
    /// RegisterSpinData adds each spin here and posts every entry in one form when PostNow allows.
    /// The list is cleared after the reply whether or not the post succeeded.
    /// </summary>
    private List<SpinDataTransport> queuedSpins = new List<SpinDataTransport>();

    /// <summary>
    /// Set by StartGameSession from the session reply. lastSpinStop holds the reel stops the server
    /// gave for the next spin.
    /// </summary>
    public static LastSpinData lastSessionData;
    public static string lastSpinStop;
    public static Dictionary<string, object> unfinishedFeature;
    public static SSSugarFrenzyData unfinishedSugarFrenzy;
    public static Dictionary<string, GambleData> unfinishedGamble;
    public static SSGambleData unfinishedGambleSS;

    /// <summary>
    /// hasAwards turns on award fetching in Initialize and RetrieveUserData. offlineAwards makes
    /// both award lists build local strings instead of asking the server.
    /// </summary>
    public bool hasAwards, offlineAwards;
    /// <summary>
    /// Fetched lazily on first use by UpdateBalance, RegisterSpinData and GetSpinDataSS, which read
    /// its MinBet, ActiveBet and Bets.
    /// </summary>
    private PlayerBetLines betLineScript;
    /// <summary>
    /// Lets only one GetReelsData request run at a time; later callers wait one frame at a time
    /// until it is cleared.
    /// </summary>
    private bool gettingReelsData;

    /// <summary>
    /// For spins that are not "normal", GetSpinDataSS checks this to choose the sugar frenzy post
    /// over the regular feature post.
    /// </summary>
    public static bool sugarFrenzyFeature{get; protected set;}

    // SS interface
    public class SSFeatureData : Dictionary<string, object> {}
    /// <summary>
    /// Adds named fields for sub entries and the feature win counter to the string-keyed feature
    /// map.
    /// </summary>
    public class SSSugarFrenzyData : SSFeatureData
    {
        public Dictionary<string, object> subs;
        public float feature_win_counter;
    }
    public class SSGambleData
    {
        public string spin_id;
        public float gamble_balance;
        public int gamble_started;
        public Dictionary<string, string> gamble_history;
        public string gamble_card;
        public bool finished;
    }
    /// <summary>
    /// Reply to a spin post on the SS path. res carries stops, reels, spin id, paytable win,
    /// matches and any feature or unfinished gamble data.
    /// </summary>
    public class SSSpinResponse
    {
        public class SSSpinData
        {
            public string stop_stops;
            public string stop_reels;
            public string spin_id;
            public string valid_line_bets;
            public float paytable_win;
            public SSMatchDataSet matches;
            public SSFeatureData feature;
            public SSFeatureData sugar_frenzy_feature;
            public SSGambleData unfinished_gamble;
        }
        public SSSpinData res;
    }
    public class SSMatchData
    {
        public class SSMatchInfo : Dictionary<string, string>
        {
            public string match_mask{ get{ return this["match_mask"]; } }
            /// <summary>
            /// Parsed with the invariant culture, so "2.50" reads as 2.5 on any device locale.
            /// Throws if the "coins" key is missing.
            /// </summary>
            public float coins{ get{ return float.Parse(this["coins"], System.Globalization.CultureInfo.InvariantCulture); } }
            /// <summary>
            /// Gives 0 when the key is absent, whereas match_mask and coins throw in that case.
            /// </summary>
            public int extra_spins{ get{ return ContainsKey("extra_spins") ? int.Parse(this["extra_spins"]) : 0; } }
        }
        public string symbols;
        public string symbols_location;
        public Dictionary<string, SSMatchInfo> matches;
    }
    public class SSMatchDataList : Dictionary<string, SSMatchData> {}
    public class SSMatchDataSet
    {
        public SSMatchDataList scatters;
        public SSMatchDataList paylines;
    }

    /// <summary>
    /// Reply to a gamble on the SS path. GambleWinSS reads only server_choice, gamble_card and
    /// finished.
    /// </summary>
    public class GambleResponseSS
    {
        public class GambleData
        {
            public string win;
            public string winner;
            public string gamble_balance;
            public string server_choice;
            public string gamble_card;
            public Dictionary<string, string> gamble_history;
            public bool finished;
        }
        public GambleData res;
    }
    // end SS interface

    // Network Response types
    // Game Session
    public class LastSpinData
    {
        public string Time;
        public string Bet;
        public string Paylines;
        public string Win;
        public string Win_Counter;
        public string Spins_Left;
        public string Spin_Type;
        /// <summary>
        /// All fields arrive as strings. Only Spin_ID is read here, and it is copied into
        /// PMSharedData.spinID when a session starts.
        /// </summary>
        public string Spin_ID;
    }
    public class NextSpinData
    {
        public string stops;
        /// <summary>
        /// reels is a comma-separated list of reel IDs, which GetReelsData splits on ','.
        /// </summary>
        public string reels;
    }
    public class GambleData
    {
        public float Bet;
        public float Win;
    }
    /// <summary>
    /// Numeric values such as max_win and game_spins arrive as strings and are parsed in
    /// StartGameSession.
    /// </summary>
    public class SessionResponse
    {
        public class SessionData
        {
            public string game_session_id;
            public string max_win;
            public LastSpinData last_spin_data;
            public NextSpinData next_spin;
            public Dictionary<string, string> gamble_history;
            public Dictionary<string, object> unfinished_feature;
            public Dictionary<string, GambleData> unfinished_gamble;
            public string game_spins;
            public string game_bets;
            public string game_wins;
            public string reels;
            public string betlines;
            public PMBundleLoader.BundleData bundle;
        }
        public SessionData res;
    }
    public class ReelData
    {
        /// <summary>
        /// GetReelsData stores Reel in player prefs under the key "reel" plus Reel_ID.
        /// </summary>
        public string Reel_ID;
        public string Reel;
    }
    public class ReelsResponse
    {
        public Dictionary<string, ReelData> reels;
    }
    // Game Spins
    public class BaseSpinResponse {}
    public class SpinData
    {
        public string spin_id;
        public NextSpinData next_spin;
        public Dictionary<string, string> next_gambles;
    }
    /// <summary>
    /// Derives from the empty BaseSpinResponse so overriding post methods can hand back other reply
    /// types through the same Action&lt;BaseSpinResponse&gt; callback. ProcessSpinResponse casts it
    /// back.
    /// </summary>
    public class SpinResponse : BaseSpinResponse
    {
        public SpinData spin;
    }
    public class GambleResponse
    {
        public class GambleData
        {
            public float bet;
            public float win;
            public string player_choice;
            public string server_choice;
        }
        public GambleData gamble;
    }
    public class PaytableContent : Dictionary<string, string> {}
    public class PaytableResponse
    {
        public PaytableContent paytable;
    }
    // Awards
    public class AwardsResponse
    {
        public PMAward.AwardsData awards;
    }
    public class AwardsResponseSS
    {
        public PMAward.AwardsDataSS res;
    }
    public class AwardClaimResponse
    {
        public PMAward.AwardInfo claim;
    }
    // end Network Response types

    public static string GetGameURL(string type)
    {
        // Resolves the active scene's short name, then asks for that game's URL of the given
        // request type, such as "awards", "gamble_spin" or "gamble_finish" below.
        return PMGameInfo.GameInfo.GetGameURL(PMGameInfo.GameInfo.GetGameShortName(PMCore.ActiveSceneName), type);
    }

    /// <summary>
    /// Posts game_id and, on a reply, stores the paytable in PayoutManager.server_payouts before
    /// calling onSuccess. A null reply does nothing, and onSuccess is not called.
    /// </summary>
    public IEnumerator GetPaytable(int gameID, Action<PaytableContent> onSuccess = null)
    {
        WWWForm form = new WWWForm();
        form.AddField("game_id", gameID.ToString());
        PaytableResponse result = null;
        yield return StartCoroutine(base.TalkToServer<PaytableResponse>("a/get_game_paytable.php", form, null, (PaytableResponse value) => {
            result = value;
        }));
        if(result != null)
        {
            PayoutManager.server_payouts = result.paytable;
            if(onSuccess != null)
                onSuccess(result.paytable);
        }
    }

    public virtual void ResumeUnfinishedFeature()
    {
    }

    /// <summary>
    /// The session reply fills the static session fields, shared player data, gamble state and bet
    /// lines. It then awaits the paytable and any reel strips before calling onSuccess. On failure,
    /// onFailure is passed to TalkToServer, and none of these fields change.
    /// </summary>
    public IEnumerator StartGameSession(int gameID, string gameType, string externalID, Action onSuccess=null, Action<string> onFailure=null)
    {
        WWWForm form = new WWWForm();
        form.AddField("game_id", gameID.ToString());
        form.AddField("type", gameType);
        // external_id is sent only when the caller supplies one.
        if(externalID != null)
            form.AddField("external_id", externalID);
        SessionResponse result = null;
        yield return StartCoroutine(
            base.TalkToServer<SessionResponse>(
                    "a/add_game_session.php",
                    form,
                    "Failed to start game session. Null response from server",
                    (SessionResponse value) => { result = value; },
                    null,                     // progress delegate
                    onFailure));
        if(result != null)
        {
            sessionID = result.res.game_session_id;
            // Missing max_win or game_spins become 0. max_win uses the invariant culture, so
            // "12.50" parses the same everywhere.
            PMSharedData.highestScore = result.res.max_win != null ? float.Parse(result.res.max_win, System.Globalization.CultureInfo.InvariantCulture) : 0f;
            PMSharedData.totalGameSpins = result.res.game_spins != null ? int.Parse(result.res.game_spins) : 0;
            PMGamble.gambleHistory = result.res.gamble_history;
            // Reset for every new session, whatever gamble history the server returns.
            PMGamble.gambleFinished = false;
            lastSessionData = result.res.last_spin_data;
            unfinishedFeature = result.res.unfinished_feature;
            unfinishedGamble = result.res.unfinished_gamble;
            PMSharedData.currentReels = result.res.reels;
            lastSpinStop = result.res.next_spin.stops;
            PMSharedData.pendingReels = result.res.next_spin.reels;
            PlayerBetLines.server_bets = result.res.betlines;
            // spinID is overwritten only when last spin data exists; otherwise the previous value
            // stays.
            if(lastSessionData != null)
            {
                PMSharedData.spinID = lastSessionData.Spin_ID;
            }
            if(result.res.bundle != null)
            {
                // The bundle is keyed by the game's name for the loader update.
                var update = new Dictionary<string, PMBundleLoader.BundleData>();
                update.Add(PMGameInfo.GameInfo.GetGameName(gameID), result.res.bundle);
                PMBundleLoader.Update(update, true, true);
            }

            // Awaited, so the paytable is stored before any reel download starts.
            yield return StartCoroutine(GetPaytable(gameID));

            // Current reels are fetched only when they are non-null and differ from the pending
            // list. GetReelsData skips ids already cached, so with current "3,4" and pending "4,5"
            // the first call downloads 3 and 4, and the second requests only 5.
            if(PMSharedData.currentReels != PMSharedData.pendingReels
                && PMSharedData.currentReels != null)
            {
                PMSharedData.reelsPending.Value = true;
                yield return StartCoroutine(GetReelsData(PMSharedData.currentReels));
            }
            if(PMSharedData.pendingReels != null)
            {
                PMSharedData.reelsPending.Value = true;
                yield return StartCoroutine(GetReelsData(PMSharedData.pendingReels));
            }
            // Marks the session as the non-SS type. onSuccess runs only after everything above has
            // finished.
            PMSharedData.gameTypeSS = false;
            if(onSuccess != null)
                onSuccess();
        }
    }

    /// <summary>
    /// Entry i of the comma list is the bonus for i+1 scatters and is copied into extraGamesBonus
    /// at index i+1-minScatters when it fits. With minScatters 3, a bonus array of length 3 and
    /// "0,0,10,15,20", indexes 0, 1 and 2 receive 10, 15 and 20, and the first two entries are
    /// ignored.
    /// </summary>
    public void SetExtraSpins(string extraspins)
    {
        if(extraspins == null)
            return;

        List<Reelset> reelsets = PMSharedData.GetAllReelsets();
        string[] esp = extraspins.Split(',');
        if(reelsets != null && esp.Length > 0)
        {
            PMCore.ForEachReelset(reelsets, delegate(Reelset r) {
                SoundHandler sound = r.GetComponent<SoundHandler>();
                for(int i=0; i<esp.Length; ++i)
                {
                    if(i+1 >= sound.minScatters && i+1 < sound.minScatters+sound.extraGamesBonus.Length)
                    {
                        // int.Parse throws on a non-numeric entry.
                        sound.extraGamesBonus[i + 1 - sound.minScatters] = int.Parse(esp[i]);
                    }
                }
                return true;
            });
        }
    }

    /// <summary>
    /// Has an effect only offline. It adds value to the balance and adds 20000 whenever the result
    /// falls below the minimum bet, so offline play can always place a bet. It then saves the
    /// balance to player prefs.
    /// </summary>
    public void UpdateBalance(double value)
    {
        if(!online)
        {
            if(!betLineScript)
                betLineScript = PMComponent.GetInstance<PlayerBetLines>();
            
            PMSharedData.playerBalance.Value += value;
            if(PMSharedData.playerBalance.Value < betLineScript.MinBet)
                PMSharedData.playerBalance.Value += 20000.0f;

            PMPlayerPrefs.SetString("balance", PMSharedData.playerBalance.ToString());
        }
    }

    public static void ResetSession()
    {
        // Clears the session, so spin and gamble calls fail with "no active session" until
        // StartGameSession runs again.
        sessionID = null;
    }

    /// <summary>
    /// Downloads only reel ids that are not yet cached, or all of them when force is set, and
    /// stores each strip in player prefs. It clears reelsPending and calls onSuccess when nothing
    /// needs downloading or when the reply arrives.
    /// </summary>
    public IEnumerator GetReelsData(string ids, bool force=false, Action onSuccess=null, Action<string> onFailure=null)
    {
        // Waits while another call holds the flag; the flag is released at the end of every path
        // below.
        while(gettingReelsData)
            yield return 0;
        gettingReelsData = true;

        string[] reels = ids.Split(',');
        string reelIDs = string.Empty;
        Dictionary<string, bool> unique = new Dictionary<string, bool>();
        // Drops duplicates and cached ids. For "7,7,9" with reel9 cached, reelIDs becomes "7,".
        for(int i=0; i<reels.Length; ++i)
        {
            if(unique.ContainsKey(reels[i]))
                continue;
            unique.Add(reels[i], true);

            if(!PMPlayerPrefs.HasKey("reel"+reels[i]) || force)
                reelIDs += reels[i]+",";
        }
        // Nothing to download, so the call succeeds at once without a request.
        if(reelIDs == string.Empty)
        {
            PMSharedData.reelsPending.Value = false;
            if(onSuccess != null)
                onSuccess();
            gettingReelsData = false;
            yield break;
        }
        // Removes the trailing comma, turning "7," into "7".
        reelIDs = reelIDs.Remove(reelIDs.Length-1);

        WWWForm form = new WWWForm();
        form.AddField("reels", reelIDs);

        ReelsResponse result = null;
        yield return StartCoroutine(
            base.TalkToServer<ReelsResponse>(
                "a/get_reels.php",
                form,
                "Failed to retrieve reels data. Null response from server",
                (ReelsResponse value) => { result = value; },
                null,
                onFailure));
        // On a null reply, reelsPending stays set and onSuccess is not called; onFailure has
        // already gone through TalkToServer.
        if(result != null)
        {
            foreach(KeyValuePair<string, ReelData> reel in result.reels)
            {
                // Uses the same key that the cache check above tests, so later calls skip these
                // reels.
                PMPlayerPrefs.SetString("reel"+reel.Value.Reel_ID, reel.Value.Reel);
            }
            PMPlayerPrefs.Save();

            PMSharedData.reelsPending.Value = false;
            if(onSuccess != null)
                onSuccess();
        }
        gettingReelsData = false;
    }

    // SpinData transaction
    protected class SpinDataTransport
    {
        public Reelset reelset;
        public bool updatePending;
        public Action<string> onFailure;
        public float winValue;
        public Action<Reelset> onSuccess;
    }

    /// <summary>
    /// Called once per queued spin on a shared form. It does not set winPosted, so RegisterSpinData
    /// adds the "win" field itself unless an override sets the flag.
    /// </summary>
    protected virtual void FillSpinData(WWWForm form, SpinDataTransport transport, ref bool winPosted, bool late)
    {
        form.AddField("type", PMSharedData.lastSpinType);
        // The format gives at least one integer digit and exactly two decimals, so 0.5 becomes
        // "0.50" and 12 becomes "12.00". The decimal separator follows the current culture.
        form.AddField("bet", transport.reelset.currentBet.ToString("###########0.00"));
        form.AddField("lines", PMSharedData.lastSpinLines.ToString());
        // When late is set, playerWin is sent as it is. Otherwise this spin's win is added, so 10
        // plus 2.5 is sent as "12.50".
        form.AddField("win_counter", (late ? PMSharedData.playerWin : PMSharedData.playerWin+transport.winValue).ToString("###########0.00"));
        form.AddField("reel_stops", transport.reelset.nextSpinStops);
        form.AddField("reels", transport.reelset.currentReelIDs);
        // Flags a normal spin that still has free games left.
        if(PMSharedData.lastSpinType == "normal" && PMSharedData.freeGames > 0)
            form.AddField("feature_pending", "true");
    }

    /// <summary>
    /// res stays null unless the reply callback runs, and RegisterSpinData treats null as a failed
    /// post.
    /// </summary>
    protected virtual IEnumerator PostSpinToServer(WWWForm form, List<SpinDataTransport> queue, Action<BaseSpinResponse> result)
    {
        SpinResponse res = null;
        yield return StartCoroutine(
            BaseRegisterSpinData<SpinResponse>(
                "g/add_game_spin.php",
                form,
                queue,
                (SpinResponse value) => { res = value; }));
        result(res);
    }

    /// <summary>
    /// RegisterSpinData uses this for every spin whose type is not "normal". The default posts to
    /// the same endpoint as normal spins.
    /// </summary>
    protected virtual IEnumerator PostFeatureSpinToServer(WWWForm form, List<SpinDataTransport> queue, Action<BaseSpinResponse> result)
    {
        SpinResponse res = null;
        yield return StartCoroutine(
            BaseRegisterSpinData<SpinResponse>(
                "g/add_game_spin.php",
                form,
                queue,
                (SpinResponse value) => { res = value; }));
        result(res);
    }

    /// <summary>
    /// Copies the spin id to both the shared data and the reelset. It stores the next stops on the
    /// reelset, where FillSpinData reads them for the following post.
    /// </summary>
    protected virtual void ProcessSpinResponse(BaseSpinResponse baseResult, Reelset reelset)
    {
        SpinResponse result = baseResult as SpinResponse;
        PMSharedData.spinID = reelset.currentSpinID = result.spin.spin_id;
        reelset.nextSpinStops = result.spin.next_spin.stops;
        PMSharedData.pendingReels = result.spin.next_spin.reels;
    }

    /// <summary>
    /// Passes the one failure message to every queued spin's onFailure.
    /// </summary>
    private void HandleSpinFailure(List<SpinDataTransport> queue, string message)
    {
        foreach(var transport in queue)
        {
            if(transport.onFailure != null)
                transport.onFailure(message);
        }
    }
    /// <summary>
    /// Removes each queued spin's bet from pendingBet.
    /// </summary>
    private void ExecuteBeforeStats(List<SpinDataTransport> queue)
    {
        foreach(var transport in queue)
        {
            PMSharedData.pendingBet -= transport.reelset.currentBet;
        }
    }
    /// <summary>
    /// Wraps TalkToServer with the spin failure message, the fan-out of failures to the queue and
    /// the pendingBet release, which is passed as TalkToServer's final callback.
    /// </summary>
    protected IEnumerator BaseRegisterSpinData<T>(string url, WWWForm form, List<SpinDataTransport> queue, Action<T> result) where T : new()
    {
        yield return StartCoroutine(
            base.TalkToServer<T>(
                url,
                form,
                "Failed to send spin info. Null response from server",
                result,
                null,       // progress delegate
                (string msg) => { HandleSpinFailure(queue, msg); },
                () => { ExecuteBeforeStats(queue); }));
    }

    // deferred spin
    protected virtual bool PostNow()
    {
        return true;
    }

    /// <summary>
    /// Offline, it settles the spin locally. Online, it queues the spin, posts the queue when
    /// PostNow allows, applies the reply to each queued reelset, fetches new reels and runs each
    /// onSuccess. A failed post returns the player to the lobby.
    /// </summary>
    public IEnumerator RegisterSpinData(float winValue, Reelset reelset, bool updatePending=true, bool late=false, Action<Reelset> onSuccess=null, Action<string> onFailure=null)
    {
        if(!online)
        {
            if(!betLineScript)
                betLineScript = PMComponent.GetInstance<PlayerBetLines>();

            // The bet is taken only for normal spins. A bet of 1 with a win of 3 adds 2, while a
            // free spin winning 3 adds 3.
            PMSharedData.playerBalance.Value += winValue - (PMSharedData.lastSpinType == "normal" ? reelset.currentBet : 0);
            PMSharedData.pendingWin = 0.0f;
            PMSharedData.pendingBet = 0.0f;

            if(PMSharedData.playerBalance.Value < betLineScript.MinBet)
                PMSharedData.playerBalance.Value += 20000.0f;
            PMSharedData.playerBalance.UpdateListeners();

            PMPlayerPrefs.SetString("balance", PMSharedData.playerBalance.ToString());
            PMPlayerPrefs.SetInt("bet", betLineScript.ActiveBet);

            // Each of the four maxiCash counters grows by its own fixed share of the bet times
            // 100.
            float betdelta = reelset.currentBet*100;
            PMSharedData.maxiCash[0].Value += betdelta * 0.0007355f;
            PMSharedData.maxiCash[1].Value += betdelta * 0.0005755f;
            PMSharedData.maxiCash[2].Value += betdelta * 0.0004395f;
            PMSharedData.maxiCash[3].Value += betdelta * 0.0002255f;

            yield return new WaitForSeconds(0.5f);
            if(onSuccess != null)
                onSuccess(reelset);
            yield break;
        }

        // Without a session, nothing is queued, and only the caller's onFailure runs.
        if(sessionID == null)
        {
            Debug.LogError("There's no active session");
            if(onFailure != null)
                onFailure("no active session");
            yield break;
        }

        SpinDataTransport transport = new SpinDataTransport();
        transport.winValue = winValue;
        transport.reelset = reelset;
        transport.updatePending = updatePending;
        transport.onFailure = onFailure;
        transport.onSuccess = onSuccess;
        queuedSpins.Add(transport);

        // When posting is deferred, the spin stays in queuedSpins and this call ends without any
        // callback.
        if(!PostNow())
            yield break;

        WWWForm form = new WWWForm();
        form.AddField("game_session_id", sessionID);
        form.AddField("spins_left", PMSharedData.freeGames.ToString());

        bool winPosted = false;
        foreach(var item in queuedSpins)
            FillSpinData(form, item, ref winPosted, late);
        // The fallback win uses only this call's winValue, even when several spins are queued.
        if(!winPosted)
            form.AddField("win", winValue.ToString("###########0.00"));

        // Marks reels as pending for the duration of the post; the flag is cleared at the end.
        PMSharedData.reelsPending.Value = true;

        BaseSpinResponse result = null;
        yield return StartCoroutine(
            PMSharedData.lastSpinType == "normal"
            ? PostSpinToServer(form, queuedSpins, (BaseSpinResponse value) => { result = value; })
            : PostFeatureSpinToServer(form, queuedSpins, (BaseSpinResponse value) => { result = value; }));

        if(result != null)
        {
            foreach(var item in queuedSpins)
            {
                // The same reply is applied to each queued reelset in turn, and each may trigger
                // its own reel download before its onSuccess.
                ProcessSpinResponse(result, item.reelset);
                if(PMSharedData.pendingReels != null)
                {
                    PMSharedData.reelsPending.Value = true;
                    yield return StartCoroutine(GetReelsData(PMSharedData.pendingReels));
                }
                if(item.onSuccess != null)
                    item.onSuccess(item.reelset);
            }
        }
        else
        {
            // After a failed post, pending bet and win are zeroed and listeners are notified so
            // displays refresh. The target game is cleared before the lobby loads.
            PMSharedData.pendingBet = 0.0f;
            PMSharedData.pendingWin = 0.0f;
            PMSharedData.playerBalance.UpdateListeners();
            PMSharedData.playerWin.UpdateListeners();
            PMSharedData.TargetGameID = 0;
            PMCore.LoadLobby();
        }

        // Runs after both branches, so failed spins are not retried.
        queuedSpins.Clear();
        PMSharedData.reelsPending.Value = false;
    }

    /// <summary>
    /// Tells the server the gamble on the current spin is over. No session check is made, and the
    /// reply is ignored.
    /// </summary>
    public IEnumerator GambleFinish()
    {
        WWWForm form = new WWWForm();
        form.AddField("game_session_id", sessionID);
        form.AddField("spin_id", PMSharedData.spinID);
        
        yield return StartCoroutine(
            base.TalkToServer<PMNetworkCore.httpGenericData>(
                "g/gamble_finish.php",
                form));
    }

    /// <summary>
    /// On a reply, stores the server's choice in nextGamble and calls onSuccess. Failures go only
    /// to onFailure through TalkToServer.
    /// </summary>
    public IEnumerator GambleWin(float bet, string type, string playerChoice, Action onSuccess, Action<string> onFailure=null)
    {
        if(sessionID == null)
        {
            Debug.LogError("There's no active session");
            if(onFailure != null)
                onFailure("no active session");
            yield break;
        }

        WWWForm form = new WWWForm();
        form.AddField("game_session_id", sessionID);
        form.AddField("spin_id", PMSharedData.spinID);
        form.AddField("bet", bet.ToString("###########0.00"));
        form.AddField("choice", playerChoice);
        form.AddField("type", type);

        GambleResponse result = null;
        yield return StartCoroutine(
            base.TalkToServer<GambleResponse>(
                "g/add_game_spin_gamble.php",
                form,
                null,       // fail message
                (GambleResponse value) => { result = value; },
                null,       // progress delegate
                onFailure));
        if(result != null)
        {
            PMSharedData.nextGamble = result.gamble.server_choice;
            if(onSuccess != null)
                onSuccess();
        }
    }
    // end spin data trnasaction

    protected override IEnumerator RetrieveUserData()
    {
        // Fetches the base user data first. Awards follow only with hasAwards, using the SS list
        // or the regular list according to gameTypeSS.
        yield return StartCoroutine(base.RetrieveUserData());
        if(hasAwards)
        {
            if(PMSharedData.gameTypeSS)
                yield return StartCoroutine(GetAwardsListSS());
            else
                yield return StartCoroutine(GetAwardsList());
        }
    }

    // Awards
    public IEnumerator GetAwardsList()
    {
        // Offline, or with offlineAwards set, the list is built from local strings without a
        // request.
        if(!online || offlineAwards)
        {
            PMAward.BuildAwardsListStrings();
            yield break;
        }

        WWWForm form = new WWWForm();
        int id = PMGameInfo.GameInfo.GetGameID(PMCore.ActiveSceneName);
        // A game id of 0 builds the list from null without calling the server.
        if(id == 0)
        {
            PMAward.BuildAwardsList(null);
            yield break;
        }
        form.AddField("game_id", id);
        AwardsResponse result = null;
        yield return StartCoroutine(
            base.TalkToServer<AwardsResponse>(
                "a/my_game_awards.php",
                form,
                null,       // fail message
                (AwardsResponse value) => { result = value; }));

        // The list is built on every path, from null when the reply is missing.
        if(result != null)
        {
            PMAward.BuildAwardsList(result.awards);
        }
        else
            PMAward.BuildAwardsList(null);
    }

    /// <summary>
    /// id is what the server receives. name is only passed to onFailure when no reply comes back.
    /// </summary>
    public IEnumerator ClaimAward(string id, string name, Action onSuccess, Action<string> onFailure)
    {
        WWWForm form = new WWWForm();
        form.AddField("award_id", id);
        AwardClaimResponse result = null;

        yield return StartCoroutine(
            base.TalkToServer<AwardClaimResponse>(
                "a/claim_game_award.php",
                form,
                null,       // fail message
                (AwardClaimResponse value) => { result = value; }));

        if(result != null)
        {
            if(onSuccess != null)
                onSuccess();
        }
        else
        {
            if(onFailure != null)
                onFailure(name);
        }
    }
    // end Awards

    // Periodical network events

    private IEnumerator UserRefresh()
    {
        // The first check comes after 10 seconds. A refresh is followed by 300 more seconds plus
        // the 5-second wait, so refreshes are at least 305 seconds apart. Otherwise the conditions
        // are checked again every 5 seconds.
        yield return new WaitForSeconds(10.0f);
        for(;;)
        {
            if(PMNetworkCore.playerAuthed && canTick && !PMComponent.InstanceExists<PMNoConnection>())
            {
                yield return StartCoroutine(RetrieveUserData());

                yield return new WaitForSeconds(300.0f);
            }
            yield return new WaitForSeconds(5.0f);
        }
    }

    private IEnumerator NetworkTick()
    {
        for(;;)
        {
            // Ticks only if no request has been made in the last 3 seconds (3 × TicksPerSecond),
            // so ordinary traffic replaces the keep-alive.
            if(PMNetworkCore.playerAuthed && canTick &&
                DateTime.Now.Ticks - PMNetworkCore.lastRequest >= 3*TimeSpan.TicksPerSecond &&
                !PMComponent.InstanceExists<PMNoConnection>())
            {
                yield return StartCoroutine(
                    base.TalkToServer<PMNetworkCore.httpGenericData>(
                        "a/tick.php", null));
            }
            yield return new WaitForSeconds(3.0f);
        }
    }
    // end Periodical network events

    protected virtual IEnumerator CustomInit()
    {
        // Hook awaited by Initialize before authentication checks; does nothing by default.
        yield break;
    }
    private IEnumerator Initialize()
    {
        if(!hasContent)
            yield break;

        // Created only when empty, as an MD5 hash of the device id plus the current UTC ticks.
        if(PMNetworkCore.instanceID == string.Empty)
            PMNetworkCore.instanceID = PMNetworkCore.ComputeHash(DeviceID.DeviceIDValue + DateTime.UtcNow.Ticks.ToString(), new MD5CryptoServiceProvider());

        yield return StartCoroutine(CustomInit());

        if(PMNetworkCore.playerAuthed)
        {
            if(hasAwards)
            {
                if(PMSharedData.gameTypeSS)
                    yield return StartCoroutine(GetAwardsListSS());
                else
                    yield return StartCoroutine(GetAwardsList());
            }

            // load friends list
            StartCoroutine(GetFriendList(() => {
                // Runs inside the friend list callback, so invitable friends are requested only
                // after the friend list loads. Initialize does not wait for either.
                StartCoroutine(GetInvitableFriendList(ShowOnlineFriends.PopulateFriendsList));
            }, false));

            VerifyBalance(0);
        }
        else
            yield return StartCoroutine(CheckPlayer());

        // Unless both device and player are authed, the method ends here. isInitializing then
        // stays true, and FixedUpdate never processes messages.
        if(!PMNetworkCore.deviceAuthed || !PMNetworkCore.playerAuthed)
            yield break;

        // Re-enables ticking, which Awake turned off, right before the loops start.
        canTick = true;
        StartCoroutine(NetworkTick());
        StartCoroutine(UserRefresh());

        PMComponent.ReleaseInstance<PMLoadingIndicator>();

        // Balance and win changes both feed VerifyBalance from here on.
        PMSharedData.playerBalance.RegisterListener(this, VerifyBalance);
        PMSharedData.playerWin.RegisterListener(this, delegate(float val) {
            VerifyBalance(val);
        });
        isInitializing = false;
    }

    // SS interface
    #region SS Interface
    protected virtual IEnumerator PostSpinToServerSS(WWWForm form, Reelset r, Action<SSSpinResponse> result)
    {
        // The empty defaults never call result, so GetSpinDataSS sees null and returns to the
        // lobby unless a subclass overrides them.
        yield break;
    }
    protected virtual IEnumerator PostFeatureSpinToServerSS(WWWForm form, Reelset r, Action<SSSpinResponse> result)
    {
        yield break;
    }
    protected virtual IEnumerator PostSugarFrenzySpinToServer(WWWForm form, Reelset r, Action<SSSpinResponse> result)
    {
        yield break;
    }
    /// <summary>
    /// Hook for applying a reply on the SS path to the reelset; empty by default.
    /// </summary>
    protected virtual void ProcessSpinResponseSS(Reelset reelset, SSSpinResponse result)
    {
    }

    /// <summary>
    /// Registered with PMGameEvents in Awake; returns false by default.
    /// </summary>
    protected virtual bool AwardHandler(PMNetworkCore.EventData evt)
    {
        return false;
    }

    /// <summary>
    /// Posts the session and line bet through one of three overridable routes. On success it
    /// applies the reply, fetches pending reels and calls onSuccess with the startup array. On a
    /// null reply it clears pending amounts and the target game and loads the lobby.
    /// </summary>
    public virtual IEnumerator GetSpinDataSS(Reelset reelset, int[] startup, Action<Reelset, int[]> onSuccess=null, Action<string> onFailure=null)
    {
        if(sessionID == null)
        {
            Debug.LogError("There's no active session");
            if(onFailure != null)
                onFailure("no active session");
            yield break;
        }

        WWWForm form = new WWWForm();
        form.AddField("game_session_id", sessionID);

        // A finished previous gamble is reported only with normal spins.
        if(PMSharedData.finishPreviousSpinGamble != null && PMSharedData.lastSpinType == "normal")
            form.AddField("finish_previous_spin_gamble", PMSharedData.finishPreviousSpinGamble);

        if(!betLineScript)
            betLineScript = PMComponent.GetInstance<PlayerBetLines>();
        // line_bet is the entry of Bets at the ActiveBet index.
        form.AddField("line_bet", betLineScript.Bets[betLineScript.ActiveBet].ToString());

        PMSharedData.reelsPending.Value = true;

        SSSpinResponse result = null;
        // Normal spins use the regular post. Other spins use the sugar frenzy post when that
        // feature is active, and the feature post otherwise.
        yield return StartCoroutine(
            PMSharedData.lastSpinType == "normal"
            ? PostSpinToServerSS(form, reelset, (SSSpinResponse value) => { result = value; })
            : sugarFrenzyFeature
                ? PostSugarFrenzySpinToServer(form, reelset, (SSSpinResponse value) => { result = value; })
                : PostFeatureSpinToServerSS(form, reelset, (SSSpinResponse value) => { result = value; }));

        if(result != null)
        {
            ProcessSpinResponseSS(reelset, result);
            if(PMSharedData.pendingReels != null)
            {
                PMSharedData.reelsPending.Value = true;
                yield return StartCoroutine(GetReelsData(PMSharedData.pendingReels));
            }
            if(onSuccess != null)
                onSuccess(reelset, startup);
        }
        else
        {
            PMSharedData.pendingBet = 0.0f;
            PMSharedData.pendingWin = 0.0f;
            PMSharedData.playerBalance.UpdateListeners();
            PMSharedData.playerWin.UpdateListeners();
            // Unlike RegisterSpinData's failure path, this also clears the target short name.
            PMSharedData.TargetGameID = 0;
            PMSharedData.TargetGameShortName = null;
            PMCore.LoadLobby();
        }

        PMSharedData.reelsPending.Value = false;
    }

    /// <summary>
    /// Sends the finish only when a previous spin gamble is recorded. The record is cleared after
    /// the request whatever the reply, so it is sent at most once.
    /// </summary>
    public IEnumerator GambleFinishSS()
    {
        if(sessionID == null)
        {
            Debug.LogError("There's no active session");
            yield break;
        }
        if(PMSharedData.finishPreviousSpinGamble == null)
            yield break;

        WWWForm form = new WWWForm();
        form.AddField("game_session_id", sessionID);
        form.AddField("spin_id", PMSharedData.finishPreviousSpinGamble);

        yield return StartCoroutine(
            base.TalkToServer<PMNetworkCore.httpResponseBase>(
                GetGameURL("gamble_finish"),
                form));
        PMSharedData.finishPreviousSpinGamble = null;
    }

    public IEnumerator GambleWinSS(float bet, string type, string playerChoice, Action onSuccess, Action<string> onFailure=null)
    {
        if(sessionID == null)
        {
            Debug.LogError("There's no active session");
            if(onFailure != null)
                onFailure("no active session");
            yield break;
        }
        // With no recorded gamble, it returns without calling either callback.
        if(PMSharedData.finishPreviousSpinGamble == null)
            yield break;

        WWWForm form = new WWWForm();
        form.AddField("game_session_id", sessionID);
        form.AddField("spin_id", PMSharedData.finishPreviousSpinGamble);
        form.AddField("bet", bet.ToString("###########0.00"));
        form.AddField("choice", playerChoice);
        form.AddField("type", type);

        GambleResponseSS result = null;
        yield return StartCoroutine(
            base.TalkToServer<GambleResponseSS>(
                GetGameURL("gamble_spin"),
                form,
                null,       // fail message
                (GambleResponseSS value) => { result = value; },
                null,       // progress delegate
                onFailure));
        if(result != null)
        {
            PMSharedData.nextGamble = result.res.server_choice;
            PMGamble.gambleCard = result.res.gamble_card;
            PMGamble.gambleFinished = result.res.finished;
            if(onSuccess != null)
                onSuccess();
        }
    }

    /// <summary>
    /// Builds the list from null when the scene has no short name. A null reply leaves the list
    /// unchanged, unlike GetAwardsList.
    /// </summary>
    public virtual IEnumerator GetAwardsListSS()
    {
        if(!online || offlineAwards)
        {
            PMAward.BuildAwardsListStrings();
            yield break;
        }

        WWWForm form = new WWWForm();
        string shortName = PMGameInfo.GameInfo.GetGameShortName(PMCore.ActiveSceneName);
        if(shortName == null)
        {
            PMAward.BuildAwardsListSS(null);
            yield break;
        }

        AwardsResponseSS result = null;
        form.AddField("game_session_id", sessionID);
        
        yield return StartCoroutine(
            base.TalkToServer<AwardsResponseSS>(
                GetGameURL("awards"),
                form,
                null,       // fail message
                (AwardsResponseSS value) => { result = value; }));

        if(result != null)
            PMAward.BuildAwardsListSS(result.res);
    }
    #endregion
    // end SS interface

    protected override void Awake()
    {
        // Turned off before base.Awake runs, so ticking stays off until Initialize re-enables it.
        canTick = false;
        base.Awake();
        isInitializing = true;
        PMGameEvents.RegisterHandler(AwardHandler);
    }

    /// <summary>
    /// unirateDialogExists is cleared by each rating response handler.
    /// </summary>
    public static bool unirateDialogExists = false;
    private static bool uniRateInitialised = false;
    private static void OnUserAttemptToRate()
    {
        // A limit of 0 is stored once the user chooses to rate.
        PMPlayerPrefs.SetFloat("UniRatePromptLimit", 0.0f);
        PMPlayerPrefs.Save();
        unirateDialogExists = false;
    }
    private static void OnUserDeclinedToRate()
    {
        // Defaults to 8, so the first decline stores 9, and each further decline adds one.
        float limit = PMPlayerPrefs.GetFloat("UniRatePromptLimit", 8.0f);
        limit++;
        PMPlayerPrefs.SetFloat("UniRatePromptLimit", limit);
        PMPlayerPrefs.SetInt("UniRatePromptOdds", 50);
        PMPlayerPrefs.Save();
        unirateDialogExists = false;
    }
    private static void OnUserWantReminder()
    {
        PMPlayerPrefs.SetInt("UniRatePromptOdds", 20);
        PMPlayerPrefs.Save();
        unirateDialogExists = false;
    }
    private static void OnDetectAppUpdated()
    {
        // Deleting both keys brings back the defaults read above after an app update.
        PMPlayerPrefs.DeleteKey("UniRatePromptLimit");
        PMPlayerPrefs.DeleteKey("UniRatePromptOdds");
        PMPlayerPrefs.Save();
    }
    private static void InitUniRate()
    {
        // The static flag attaches the handlers only once, even with several instances.
        if(uniRateInitialised)
            return;
        uniRateInitialised = true;
        UniRate.Instance.OnUserAttemptToRate += OnUserAttemptToRate;
        UniRate.Instance.OnUserDeclinedToRate += OnUserDeclinedToRate;
        UniRate.Instance.OnUserWantReminderToRate += OnUserWantReminder;
        UniRate.Instance.OnDetectAppUpdated += OnDetectAppUpdated;
    }

    protected virtual void CustomStart() {}
    private void Start()
    {
        // Rating handlers and the subclass's start hook run before the Initialize coroutine
        // begins.
        InitUniRate();
        CustomStart();
        StartCoroutine(Initialize());
    }

    private void FixedUpdate()
    {
        // Messages and events wait until the player is authed, no loading indicator exists and
        // Initialize has finished.
        if(PMNetworkCore.playerAuthed && !PMComponent.InstanceExists<PMLoadingIndicator>() && !isInitializing)
        {
            PMPlayerMessage.ProcessMessages();
            PMGameEvents.ProcessEvents();
        }

        // While Escape is held, the PMExitDialog instance is requested on every physics step.
        if(Input.GetKey(KeyCode.Escape))
            PMComponent.GetInstance<PMExitDialog>();
    }
}
