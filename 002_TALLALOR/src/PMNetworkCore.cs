/*
 * Talks to the game server over HTTP. It resolves and picks a server, fetches a session salt, logs
 * the device in, then logs the player in with a stored token key, and from then on carries game
 * calls through TalkToServer. Calls that carry a post_hash go through httpPost, which retries up
 * to maxRetries times and hashes the sorted form fields with the session salt. On success,
 * httpPost parses the JSON on a side thread, and ParseMeta then spreads the meta block into shared
 * game state. Static flags (pendingRequest, deviceLoginPending, pendingSimplePost) and the
 * loggingIn field serialize the coroutines, while deviceAuthed, playerAuthed and sessionSalt carry
 * login state between calls.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using JsonFx.Json;
using System.Security.Cryptography;
using System.Text;
using System.Globalization;

/// <summary>
/// Awake stores this component in the static instance, and every request method reads that
/// instance's online and canTalk flags, so a component must have woken before any request starts.
/// </summary>
public class PMNetworkCore : PMComponent
{
	/// <summary>
    /// URL pair used for custom lookup resolution. URL's must map to correct IP's.
    /// </summary>
    public class URLPair {
		/// <summary>
		/// url is the full request URL; ip, when set, is passed as the second argument of every
		/// HTTPRequest built in this class, and stays null when DnsServerLookup could not resolve
		/// the host.
		/// </summary>
		public string url;
		public string ip;
		
		public URLPair(string url, string ip = null) {
			this.url = url;
			this.ip = ip;
		}
		
		public override string ToString() {
			// Used in log lines: a pair with an address prints as the URL, a space, then the
			// address; without one it prints the URL alone.
			return (ip != null) ? url + " " + ip : url;
		}
	}

    /// <summary>
    /// Data structure holding information generic information contained in response/data/data fields.
    /// </summary>
    public class httpGenericData : Dictionary<string, string> {}
	
	/// <summary>
    /// Data structure holding basic response data contained in response/meta field.
    /// </summary>
    public class httpResponseBase {
        /// <summary>
        /// Every response type derives from this, so ParseRequestID and ParseMeta can read the meta
        /// block without knowing the data type.
        /// </summary>
        public httpMeta meta;
	}
	
	/// <summary>
    /// Data structure holding full response data.
    /// </summary>
	public class httpResponse<T> : httpResponseBase where T : new() {
        /// <summary>
        /// Possible generic response data.
        /// </summary>
        public T data;
	}

    /// <summary>
    /// Data structure holding basic user info data.
    /// </summary>
    public class httpInfo {
        /// <summary>
        /// The account flags here are strings; ParseInfo treats each one as on only when it is
        /// exactly "1".
        /// </summary>
        public string Name;
        public string Facebook_Connected;
        public string Facebook_Logged_In;
        public string Friends_Updated_Time;
        public string Facebook_Email_Opt_In;
        public string Facebook_Email_Opt_In_Bonus;
        public string Facebook_First_Login_Bonus;
    }

    /// <summary>
    /// Data structure holding basic player stats data.
    /// </summary>
    public class httpStats {
        /// <summary>
        /// Numbers arrive as strings and are parsed in UpdatePlayerStats: bet and balance with the
        /// invariant culture, level, spin and point counts with int.Parse or long.Parse.
        /// </summary>
        public string Current_Level;
        public string Current_Level_Name;
        public string Maximum_Bet;
        public string Next_Level;
        public string Next_Level_Name;
        public string Prev_Level_Name;
        public string Lower_Points_Limit;
        public string User_Points;
        public string Points_To_Advance;
        public string Total_Spins;
        public string Balance_Coins;
        public string Balance_Red_Gems;
    }

    public class httpBonuses : Dictionary<string, object> {}
    public class MessageData {
        public long Created_Time;
        public long Expiry_Time;
        public string Subject;
        public int Priority;
        public string Message;
        public float Delay;
        /// <summary>
        /// ParseMessages overwrites this from the list the message arrived in, so the message is
        /// marked as a system message exactly when it came from system_messages.
        /// </summary>
        public bool isSystemMessage;
    }
    public class httpMessages : Dictionary<string, MessageData> {}

    public class EventData {
        public long created_time;
        public int priority;
        /// <summary>
        /// The @ prefix lets the field use the C# keyword as its name, so it lines up with an
        /// "event" key in the JSON.
        /// </summary>
        public string @event;
        public string data;
    }
    public class GameEvents : Dictionary<string, EventData> {}
    /// <summary>
    /// Outer key is a game's short name and inner key an event key; ParseEvents reads only the
    /// inner map of the active game.
    /// </summary>
    public class httpEvents : Dictionary<string, GameEvents> {}

    public class JackpotData : Dictionary<string, object> {}
    /// <summary>
    /// Keyed by jackpot name; ParseJackpots merges each entry into JackpotCredits.jackpots.
    /// </summary>
    public class httpJackpots : Dictionary<string, JackpotData> {}

    public class GameListData
    {
        public bool available;
        public bool unlocked;
        public bool enabled;
        public int min_level;
        public string min_level_name;
        public float priority;
    }
    /// <summary>
    /// Keyed by game; ParseGameList assigns the whole map to StartGame.levelUnlocks.
    /// </summary>
    public class httpGameList : Dictionary<string, GameListData> {}

    /// <summary>
    /// Data structure holding response meta data.
    /// </summary>
    public class httpMeta {
        public string UTC;
		/// <summary>
		/// Passed to PMCore.ParseUTCTime each time stats are parsed, before any stats are applied.
		/// </summary>
		public long time;
        public string player_id;
        /// <summary>
        /// Only the exact string "ok" counts as success in ParseMeta, CheckResponse,
        /// PostDeviceLogin and LoginUserKey.
        /// </summary>
        public string status;
        public string status_reason;
        public string request_id;
        /// <summary>
        /// When nonzero, ParseRequestID stores it, and the next httpPost sends it back as
        /// request_id.
        /// </summary>
        public long next_request_id;

        public httpStats stats;
        public httpBonuses bonuses;
        public httpMessages player_messages;
        public httpMessages system_messages;
        public httpEvents game_events;
        public httpJackpots game_jackpots;
        public JackpotData platinum_jackpot;
        public httpInfo info;
        public httpGameList games_list;
        public Dictionary<string, object> flags;

        /// <summary>
        /// ParseBonuses copies these four into the shared bonus values exactly as sent, null
        /// included.
        /// </summary>
        public PMSharedData.PlayerBonusData player_bonus;
        public PMSharedData.DailyBonusData player_loyalty_bonus;
        public PMSharedData.MiniGameBonusData mini_bonus;
        public PMSharedData.JackpotZoneData jackpot_zone;
        public string notifications_enabled;
	}

	/// <summary>
	/// Both timeouts apply to each attempt, so one httpGet or httpPost can run through maxRetries
	/// attempts, here five of up to ten seconds each, before it gives up.
	/// </summary>
	public static long requestTimeout = 10; // in seconds
	public static long connectTimeout = 5; // in seconds
    public static int maxRetries = 5;
    /// <summary>
    /// httpGet and httpPost show the network indicator once attemptID reaches this, so with 3 it
    /// appears after the third failed attempt and stays until a success or an error status releases
    /// it.
    /// </summary>
    public static int networkIconLimit = 3; // minimum number failures before show the network connecting indicator

    private static string appID = "YOUR_APP_ID";

    /// <summary>
    /// Sent as the id field of the device login form.
    /// </summary>
    private static string slotsID = "35";

    /// <summary>
    /// Set by PostDeviceLogin to the MD5 hex of the session salt followed by appID, and sent as the
    /// pass field.
    /// </summary>
    public string deviceHash;
    public bool resetPlayer;
    
    /// <summary>
    /// Holds the device player key from the last successful LoginUserKey, which also saves it in
    /// prefs under tokenkey.
    /// </summary>
    protected string tokenKey = string.Empty;
	
	protected static string publicKey = "YOUR_PUBLIC_KEY";

    /// <summary>
    /// DnsServerLookup replaces this with one entry per resolved address, in random order, so
    /// serverID indexes a list whose length can change between logins.
    /// </summary>
    protected static URLPair[] serverList = {
        new URLPair("https://game-server.example/project_slots/")
    };

    /// <summary>
    /// Shared by the static request methods and the dialog coroutines they start.
    /// </summary>
    protected static PMNetworkCore instance = null;
    /// <summary>
    /// When false, every request coroutine returns at once, and LoginDevice marks the device authed
    /// without contacting a server.
    /// </summary>
    public bool online = true;
    /// <summary>
    /// Cleared by a disabled account, an invalid user session or a device-not-allowed reply; after
    /// that every request method returns without sending.
    /// </summary>
    public bool canTalk = true;
    /// <summary>
    /// When false, UpdatePlayerStats leaves the coin balance untouched but still applies the other
    /// stats.
    /// </summary>
    public bool updateBalance = true;
    public bool ShowDebug = true;
    /// <summary>
    /// The two login stages: TalkToServer needs playerAuthed, and LoginUserKey first brings
    /// deviceAuthed up through LoginDevice. Failed requests clear one or both, which sends the next
    /// call through login again.
    /// </summary>
    public static bool deviceAuthed { get; protected set; }
    public static bool playerAuthed { get; protected set; }
    /// <summary>
    /// Body of the device salt reply, trimmed; it prefixes every post hash and the device hash, and
    /// null means the salt step has not succeeded.
    /// </summary>
    public static string sessionSalt { get; protected set; }
    public static string instanceID = string.Empty;

    /// <summary>
    /// -1 means no server is chosen yet; ServerURL and ServerIPAddress then select entry 0.
    /// </summary>
    private static int serverID = -1;
    /// <summary>
    /// Replaces the list with one server and selects it; a later DnsServerLookup still expands that
    /// URL into one entry per address.
    /// </summary>
    public static void ForceTestServer(string server) {
        serverList = new URLPair[] { new URLPair(server) };
        serverID = 0;
    }
    /// <summary>
    /// Falls back to the first entry when no server has been chosen yet.
    /// </summary>
    public static string ServerURL {
        get {
            if (serverID < 0) {
                serverID = 0;
            }
            return serverList[serverID].url;
        }
    }
    public static string ServerIPAddress {
        get {
            if (serverID < 0) {
                serverID = 0;
            }
            return serverList[serverID].ip;
        }
    }

    /// <summary>
    /// Overwritten by PostDeviceLogin with the version value from the device login reply.
    /// </summary>
    public static string slotsVersion = "0.0.0";
    
    /// <summary>
    /// Appends a path to the current server URL and carries that entry's address, so
    /// "o/device_salt.php" becomes the chosen server URL plus that path.
    /// </summary>
    public static URLPair BuildURL(string url) {
        return new URLPair(ServerURL + url, ServerIPAddress);
    }

	/// <summary>
	/// Server times count microseconds since the epoch, ten ticks of 100 ns each: 1500000 becomes
	/// 15000000 ticks, 1.5 seconds past the epoch. Zero or less returns the epoch itself.
	/// </summary>
	public static DateTime ServerTimeToDateTime(long server_time) {
		DateTime epoc = new DateTime(1970, 1, 1);

		if (server_time <=  0) {
			return epoc;
		}

		return epoc.AddTicks(server_time * 10);
	}
	/// <summary>
	/// Inverse of ServerTimeToDateTime: the tick count divided by ten, so 1.5 seconds past the
	/// epoch gives 1500000, and any time at or before the epoch gives 0.
	/// </summary>
	public static long DateTimeToServerTime(DateTime time) {
		DateTime epoc = new DateTime(1970, 1, 1);

		if (time <= epoc) {
			return 0;
		}

        return (time - epoc).Ticks / 10;
	}

    /// <summary>
    /// Waits one frame, then opens the screen only if none exists, so several replies in a row
    /// still show a single update dialog.
    /// </summary>
    protected static IEnumerator DelayedShowUpdateDialog(string url) {
        yield return 0;
        if (!InstanceExists<PMUpdateScreen>()) {
            PMUpdateScreen dialog = GetInstance<PMUpdateScreen>(true, true);
            dialog.updateURL = url;
        }
    }

    /// <summary>
    /// Same one-frame wait and single-instance check, for the expired session dialog; loginfail is
    /// passed on to the dialog.
    /// </summary>
    protected static IEnumerator DelayedShowExpiredDialog(bool loginfail) {
        yield return 0;
        if (!InstanceExists<PMExpiredSessionDialog>()) {
            PMExpiredSessionDialog dialog = GetInstance<PMExpiredSessionDialog>(true, true);
            dialog.SetValues(loginfail);
        }
    }

	/// <summary>
	/// Last request id handed out by the server, sent with each httpPost.
	/// </summary>
	private static long requestID = 0;
    /// <summary>
    /// TalkToServer holds this around each POST, so only one form call is in flight. GET calls wait
    /// for it but never take it.
    /// </summary>
    private static bool pendingRequest = false;
    /// <summary>
    /// Set while LoginDevice runs, so httpSimplePost waits until the salt and the device login are
    /// done.
    /// </summary>
    private static bool deviceLoginPending = false;
    /// <summary>
    /// Lets only one httpSimplePost run at a time.
    /// </summary>
    private static bool pendingSimplePost = false;
    /// <summary>
    /// Local clock ticks taken after each httpPost attempt finishes.
    /// </summary>
    public static long lastRequest = 0;
    /// <summary>
    /// Set when the server says a forced login is needed; while it is set, CheckPlayer and
    /// AnonymousLogin do not log in on their own.
    /// </summary>
    public static bool sessionExists = false;

    /// <summary>
    /// Polls once a frame until no POST is in flight, then runs the action; a null action only
    /// waits.
    /// </summary>
    public static IEnumerator WaitForRequests(Action execute) {
        while (pendingRequest) {
            yield return 0;
        }
        if (execute != null) {
            execute.Invoke();
        }
    }

    /// <summary>
    /// A zero next id keeps the previous requestID, and debug builds log a warning.
    /// </summary>
    private void ParseRequestID(string url, httpResponseBase response) {
        if (response.meta.next_request_id != 0) {
            requestID = response.meta.next_request_id;
        } else if (UnityEngine.Debug.isDebugBuild) {
            UnityEngine.Debug.LogWarning("No valid request id in " + url);
        }
    }

    /// <summary>
    /// A null info leaves every shared value as it was.
    /// </summary>
    public void ParseInfo(string url, httpInfo info) {
        if (info == null)
            return;
        // The name is written only when it differs, so the value is not rewritten with the same
        // name.
        if (info.Name != PMSharedData.currentPlayerName) {
            PMSharedData.currentPlayerName.Value = info.Name;
        }

        // Each flag is on only for the exact string "1"; anything else, null included, reads as
        // off.
        PMSharedData.connectedToFB = (info.Facebook_Connected == "1");
        PMSharedData.loggedInToFB = (info.Facebook_Logged_In == "1");
        PMSharedData.newsletterActive = (info.Facebook_Email_Opt_In == "1");
        PMSharedData.newsletterBonus = info.Facebook_Email_Opt_In_Bonus;
        PMSharedData.fbConnectBonus = info.Facebook_First_Login_Bonus;
    }
    public void ParseFlags(string url, Dictionary<string, object> flags) {
        if (flags == null) {
            return;
        }

        // Only the presence of the key matters and its value is not read; the low funds dialog
        // opens unless it has already been shown.
        if (flags.ContainsKey("show_low_coins_popup") && !PMLowFundsDialog.showedLowFunds) {
            GetInstance<PMLowFundsDialog>(true, true);
        }
    }
    public IEnumerator UpdatePlayerStats(httpStats stats) {
        // A negative balance ends the update before anything is parsed.
        if (PMSharedData.playerBalance < 0) {
            yield break;
        }

        // Handle max bet increase
        if (float.Parse(stats.Maximum_Bet, CultureInfo.InvariantCulture) > PMSharedData.playerMaxBet.Value) {
            // Checked before the wait, against the max bet still stored, so the flags mark a rise
            // even though the new value is written afterward.
            PMLevelProgress.maxBetChanged = true;
            PMLevelProgressTALLALOR.maxBetChanged = true;
        }

        // Nothing below is written until the reelsets are ready.
        yield return StartCoroutine(PMCore.WaitForReelsets());
        
        if (updateBalance) {
		    PMSharedData.playerBalance.Value = double.Parse(stats.Balance_Coins, CultureInfo.InvariantCulture);
        }

        PMSharedData.playerMaxBet.Value = float.Parse(stats.Maximum_Bet, CultureInfo.InvariantCulture);

        PMSharedData.currentLevelID = int.Parse(stats.Current_Level);
        // An empty next level gives -1, which the branch below treats as the top level.
        PMSharedData.nextLevelID = (!string.IsNullOrEmpty(stats.Next_Level)) ? int.Parse(stats.Next_Level) : -1;

        PMSharedData.totalSpins = (!string.IsNullOrEmpty(stats.Total_Spins)) ? int.Parse(stats.Total_Spins) : 0;

        if (PMSharedData.currentLevel != stats.Current_Level_Name && PMSharedData.currentLevel != string.Empty) {
            PMSharedData.currentLevel.Value = stats.Current_Level_Name;
        } else {
            PMSharedData.currentLevel.Value = stats.Current_Level_Name;
        }
        
        // At the top level the next level name and both point values are zeroed, so progress shows
        // nothing left to earn.
        if (PMSharedData.nextLevelID >= 0) {
            PMSharedData.nextLevel.Value = (stats.Next_Level_Name != null) ? stats.Next_Level_Name : string.Empty;
            // Points are counted from the level's lower limit. With lower 1000, advance 5000 and
            // user 3000, pointsNeeded is 4000 and currentPoints 2000; with user 6000,
            // currentPoints is capped at 4000.
            PMSharedData.pointsNeeded.Value = (stats.Points_To_Advance != null) ? long.Parse(stats.Points_To_Advance) - long.Parse(stats.Lower_Points_Limit) : 0;
            PMSharedData.currentPoints.Value = Math.Min(PMSharedData.pointsNeeded.Value, long.Parse(stats.User_Points) - long.Parse(stats.Lower_Points_Limit));
        } else {
            PMSharedData.nextLevel.Value = string.Empty;
            PMSharedData.currentPoints.Value = 0;
            PMSharedData.pointsNeeded.Value = 0;
        }        
    }
    /// <summary>
    /// Runs the update as a coroutine on this component, so ParseMeta returns before the stats are
    /// applied; missing stats or no instance only log, in debug builds.
    /// </summary>
    private void ParsePlayerStats(string url, httpStats stats) {
        if (stats != null && instance != null) {
            StartCoroutine(UpdatePlayerStats(stats));
        } else if (UnityEngine.Debug.isDebugBuild) {
            UnityEngine.Debug.LogWarning("No valid stats data in " + url);
        }
    }

    /// <summary>
    /// A null meta changes nothing; otherwise each bonus block is copied as sent and
    /// UpdateListeners is called on the daily bonus after assigning it.
    /// </summary>
    private void ParseBonuses(string url, httpMeta meta) {
        if (meta == null)
            return;

        PMSharedData.playerBonusData.Value = meta.player_bonus;
        PMSharedData.miniBonusData.Value = meta.mini_bonus;
        PMSharedData.jackpotZoneData.Value = meta.jackpot_zone;
        PMSharedData.dailyBonusData.Value = meta.player_loyalty_bonus;
        PMSharedData.dailyBonusData.UpdateListeners();

        // The multiplier changes only when the mini bonus is present and marked ready.
        if (meta.mini_bonus != null && meta.mini_bonus.ready) {
            MiniGamesMultiplier.currentMultiplier.Value = meta.mini_bonus.multiplier;
        }
    }

    /// <summary>
    /// Merges into the shared table: listed keys are replaced and keys not listed are kept.
    /// </summary>
    public void ParseJackpots(string url, httpJackpots jackpots) {
        if (jackpots == null)
            return;
        
        foreach (KeyValuePair<string, JackpotData> datapair in jackpots) {
            JackpotCredits.jackpots[datapair.Key] = datapair.Value;
        }
    }

    /// <summary>
    /// Replaces the unlock table whole; a null list keeps the old one.
    /// </summary>
    public void ParseGameList(string url, httpGameList gamelist) {
        if (gamelist == null)
            return;

        StartGame.levelUnlocks = gamelist;
    }

	/// <summary>
	/// Player messages are queued before system messages, each list in its dictionary's order.
	/// </summary>
	private void ParseMessages(string url, httpMessages player_messages, httpMessages system_messages) {
        // The queue is rebuilt from each response; the viewed markers are kept, so a message read
        // but not yet reported (or a late reply that still lists it) is not shown again.
        PMPlayerMessage.messageQueue.Clear();

        if (player_messages != null) {
            foreach (KeyValuePair<string, MessageData> datapair in player_messages) {
                datapair.Value.isSystemMessage = false;
                PMPlayerMessage.messageQueue.Add(datapair.Value);
            }
        }
        if (system_messages != null) {
            foreach (KeyValuePair<string, MessageData> datapair in system_messages) {
                datapair.Value.isSystemMessage = true;
                PMPlayerMessage.messageQueue.Add(datapair.Value);
            }
        }
	}

    /// <summary>
    /// The queue is always cleared. Only events listed under the active scene's short game name are
    /// queued, so no events, an unknown short name or no entry for it leave the queue empty.
    /// </summary>
    private void ParseEvents(string url, httpEvents events) {
        PMGameEvents.eventQueue.Clear();

        if (events != null) {
            string shortName = PMGameInfo.GameInfo.GetGameShortName(PMCore.ActiveSceneName);

            if (shortName != null) {
                if (!events.ContainsKey(shortName)) {
                    return;
                }
                foreach (KeyValuePair<string, EventData> datapair in events[shortName]) {
                    PMGameEvents.eventQueue.Add(datapair.Value);
                }
            }
        }
    }

    /// <summary>
    /// Parse the response meta data.
    /// </summary>
    /// <param name="url">URL.</param>
    /// <param name="meta">Metadata.</param>
    public void ParseMeta(string url, httpMeta meta, bool hasStats = true, Action beforeStats = null) {
        // Any status other than "ok" skips everything below, including the player id.
        if (meta.status != "ok") {
            return;
        }

        PMSharedData.notificationFlags.Value = meta.notifications_enabled;

        // With hasStats false, as in device login, only the notification flag, player id, info and
        // flags are read.
        if (hasStats) {
            PMCore.ParseUTCTime(meta.time);
            // beforeStats runs after the clock is synced and before stats and bonuses are applied;
            // LoginUserKey uses it to clear the level name.
            if (beforeStats != null) {
                beforeStats.Invoke();
            }
            ParsePlayerStats(url, meta.stats);
            ParseBonuses(url, meta);
            ParseMessages(url, meta.player_messages, meta.system_messages);
            ParseEvents(url, meta.game_events);

		    // Platinum is stored first, so an entry with the same key in game_jackpots replaces
		    // it.
		    if (meta.platinum_jackpot != null) {
			    JackpotCredits.jackpots["platinum"] = meta.platinum_jackpot;
		    }
            ParseJackpots(url, meta.game_jackpots);
            ParseGameList(url, meta.games_list);
        }

        if (meta.player_id != null) {
            PMSharedData.currentPlayerID.Value = meta.player_id;
        }
        ParseInfo(url, meta.info);
        ParseFlags(url, meta.flags);
    }

    /// <summary>
    /// Loops until the device reports a network: while none is reachable it opens the no-connection
    /// dialog, waits for it to close, and checks again.
    /// </summary>
    public static IEnumerator WaitForConnection() {
        while(true) {
            while (InstanceExists<PMNoConnection>()) {
                yield return 0;
            }

            // Reachability only says a network kind is available, not that the server answers; the
            // request retries handle that.
            if (Application.internetReachability == NetworkReachability.NotReachable) {
                GetInstance<PMNoConnection>(true, true);
            } else {
                break;
            }
        }
    }

    /// <summary>
    /// Sends the log to analytics when an instance exists, then posts subject and message to the
    /// log endpoint through httpSimplePost, which adds no post hash.
    /// </summary>
    public static IEnumerator SendServerLog(string message, string subject = "Server log") {
        if (Analytics.Instance != null) {
            Analytics.Instance.SendEventHit(message, subject);
        }

        WWWForm form = new WWWForm();
        form.AddField("subject", subject);
        form.AddField("message", message);
        // Started on the static coroutine host, so the call also works from static code.
        yield return PMStaticCoroutineInstance.Instance.StartCoroutine(httpSimplePost(
            PMNetworkCore.BuildURL("o/slots_log.php"),
            form
        ));
    }

    /// <summary>
    /// Joins the viewed message ids with commas: ids 12 and 40 give "12,40". Only the keys are
    /// sent, not their flags, and with none the result is empty.
    /// </summary>
    private string BuildMessageString() {
        if (PMPlayerMessage.messagesViewed.Count <= 0) {
            return string.Empty;
        }
        
        string result = string.Empty;
        foreach (KeyValuePair<long, bool> datapair in PMPlayerMessage.messagesViewed) {
            if (result != string.Empty) {
                result += ",";
            }
            result += datapair.Key;
        }

        return result;
    }

    /// <summary>
    /// Builds the text that httpPost hashes and that debug logs print.
    /// </summary>
    public static string BuildPostString(WWWForm form) {
        string requestString = string.Empty;

        // Build set of fields
        string[] splitData = Encoding.Default.GetString(form.data).Split(new char[] { '&' });
        // form.data is the URL-encoded body: splitting on & yields key=value pieces, and pieces
        // without = are dropped. Ordinal sorting makes the order independent of how fields were
        // added, and a key added more than once keeps its last value, so after retries the text
        // holds the newest timestamp and attemptID.
        SortedDictionary<string, string> fields = new SortedDictionary<string, string>(StringComparer.Ordinal);
        for (int i = 0; i < splitData.Length; ++i) {
            string[] keyValue = splitData[i].Split(new char[] { '=' });
            if (keyValue.Length > 1) {
                fields[keyValue[0]] = keyValue[1];
            }
        }

        // Append form values to the request string
        foreach (var pair in fields) {
            // post_hash and post_text are left out. Values are unescaped, and each pair ends with
            // a newline, so fields timestamp=5 and id=3 give "id=3\ntimestamp=5\n".
            if (pair.Key != "post_hash" && pair.Key != "post_text") {
                requestString += pair.Key + "=" + WWW.UnEscapeURL(pair.Value) + "\n";
            }
        }

        return requestString;
    }

    /// <summary>
    /// SHA-256 of the session salt followed by the post text, written as 64 lowercase hex digits.
    /// </summary>
    public static string BuildPostHash(string s) {
        return ComputeHash(sessionSalt + s, new SHA256Managed());
    }

	/// <summary>
	/// Unlike httpGet, it parses nothing and hands the raw body to result. 200 or 304 counts as
	/// success, and an exception or any other status ends it; only an attempt that ends with
	/// neither an exception nor a response is tried again.
	/// </summary>
	public static IEnumerator httpSimpleGet(URLPair url, Action<string> result, bool withCredentials = true) {
		if (!instance.online || !instance.canTalk) {
			yield break;
		}

        yield return PMStaticCoroutineInstance.Instance.StartCoroutine(WaitForConnection());

        int attemptID = 0;

        while (attemptID < maxRetries) {
            var request = new BestHTTP.HTTPRequest(new System.Uri(url.url), url.ip, BestHTTP.HTTPMethods.Get);
            request.Timeout = TimeSpan.FromSeconds(requestTimeout);
            request.ConnectTimeout = TimeSpan.FromSeconds(connectTimeout);
            request.DisableCache = true;
            request.Send();

            while (request.State == BestHTTP.HTTPRequestStates.Processing || request.State == BestHTTP.HTTPRequestStates.Queued) {
                yield return 0;
            }

            if (request.Exception != null) {
                break;
            }
            
            // 304 counts as success here, alongside 200.
            bool validResponse = request.Response != null && (request.Response.StatusCode == 200 || request.Response.StatusCode == 304);
            if (validResponse) {
                if (UnityEngine.Debug.isDebugBuild) {
                    UnityEngine.Debug.Log("SIMPLE GET (" +  url + "): " + Environment.NewLine + request.Response.DataAsText);
                }
                if (result != null) {
                    result.Invoke(request.Response.DataAsText);
                }

                break;
            } else if (request.Response != null && request.Response.StatusCode != 200) {
                if (UnityEngine.Debug.isDebugBuild) {
                    UnityEngine.Debug.LogError("SIMPLE GET (" + url + ")\nStatus code: " + request.Response.StatusCode + " Status text:" + request.Response.DataAsText);
                }
                break;
            }

            attemptID++;
        }
	}

	/// <summary>
	/// Sends a GET with the same retry loop as httpPost, but it sends no hash and no request id,
	/// and it skips ParseMeta when hasStats is false. Success parses the body and passes it to
	/// result. Error statuses other than 400 end the call after handling 401 and 503; timeouts,
	/// exceptions and 400 are retried.
	/// </summary>
	public IEnumerator httpGet<T>(URLPair url, Action<T> result, bool hasStats = true, Action<string> unhandledError = null, float forceDelay = 0f) where T : httpResponseBase {
		if (!instance.online || !instance.canTalk) {
			yield break;
		}

        yield return StartCoroutine(WaitForConnection());

        int attemptID = 0;

        while (attemptID < maxRetries) {
            var request = new BestHTTP.HTTPRequest(new System.Uri(url.url), url.ip, BestHTTP.HTTPMethods.Get);
            request.Timeout = TimeSpan.FromSeconds(requestTimeout);
            request.ConnectTimeout = TimeSpan.FromSeconds(connectTimeout);
            request.DisableCache = true;
            request.Send();

            while (request.State == BestHTTP.HTTPRequestStates.Processing || request.State == BestHTTP.HTTPRequestStates.Queued) {
                yield return 0;
            }

            // A TLS handshake failure reported with this message pushes attemptID to the limit, so
            // this pass is the last.
            if (request.State == BestHTTP.HTTPRequestStates.Error) {
                UnityEngine.Debug.Log(request.Exception.Message);
                if (request.Exception.Message == "The authentication or decryption has failed.") {
                    attemptID = maxRetries;
                }
            }

            bool timedOut = request.State == BestHTTP.HTTPRequestStates.ConnectionTimedOut || request.State == BestHTTP.HTTPRequestStates.TimedOut;
            bool validResponse = request.State == BestHTTP.HTTPRequestStates.Finished && request.Response.StatusCode == 200;

            // Only Finished with 200 succeeds. A 400 is kept out of the error branch below, so it
            // falls through to the retry path like a timeout.
            if (validResponse) {
                // success
                ReleaseInstance<PMNetworkIndicator>();

                // forceDelay holds the result back for that many seconds after the reply has
                // arrived.
                if (forceDelay > 0f) {
                    yield return new WaitForSeconds(forceDelay);
                }

                if (instance.ShowDebug && UnityEngine.Debug.isDebugBuild) {
                    UnityEngine.Debug.Log("GET (" + url + "): " + Environment.NewLine + request.Response.DataAsText);
                }

                T response = null;
                // JSON parsing runs on the side thread. If it throws, ExecuteOnSideThread logs the
                // message and response stays null, so neither meta nor result is handled.
                yield return StartCoroutine(ExecuteOnSideThread(() => {
                    response = JsonReader.Deserialize<T>(request.Response.DataAsText);
                }));

                if (response != null) {
                    if (hasStats) {
                        // Only meta is parsed here; a GET never changes requestID.
                        ParseMeta(url.url, response.meta);
                    }
                    
                    if (result != null) {
                        result.Invoke(response);
                    }
                }
                yield break;
            } else if (request.Response != null && request.Response.StatusCode != 200 && request.Response.StatusCode != 400) {
                ReleaseInstance<PMNetworkIndicator>();
                if (UnityEngine.Debug.isDebugBuild) {
                    UnityEngine.Debug.LogError(url + "\nStatus code: " + request.Response.StatusCode + " Status text:" + request.Response.DataAsText);
                }

                // On 401 the body text picks the case: a disabled account or invalid user session
                // stops all traffic and opens the account error, an invalid device session asks
                // the caller to log in again, and an expired user session opens the expired
                // dialog.
                if (request.Response.StatusCode == 401) {
                    if (request.Response.DataAsText.Contains("Disabled User Account") || request.Response.DataAsText == "Invalid User Session") {
                        deviceAuthed = false;
                        instance.canTalk = false;
                        GetInstance<PMAccountError>(true, true);
                    } else if (request.Response.DataAsText == "Invalid Device Session") {
                        deviceAuthed = false;
                        if (unhandledError != null) {
                            // "RELOGIN" is the signal TalkToServer checks to send the whole call
                            // again. 503 and unknown statuses hand on their status code instead,
                            // and only the user-session and disabled-account cases block further
                            // traffic.
                            unhandledError.Invoke("RELOGIN");
                        }
                    } else if (request.Response.DataAsText == "Expired User Session") {
                        instance.StartCoroutine(DelayedShowExpiredDialog(false));
                    }  
                } else if (request.Response.StatusCode == 503) {
                    // A 503 clears device auth and hands the status code to the caller, so the
                    // next call logs the device in again.
                    deviceAuthed = false;
                    if (unhandledError != null) {
                        unhandledError.Invoke(request.Response.StatusCode.ToString());
                    }
                } else {
                    if (unhandledError != null) {
                        unhandledError.Invoke(request.Response.StatusCode.ToString());
                    }
                }

                // Any status handled in this branch ends the call and clears playerAuthed, so the
                // next TalkToServer passes through CheckPlayer and logs in again.
                playerAuthed = false;
                yield break;
            } else {
                if (UnityEngine.Debug.isDebugBuild) {
                    if (timedOut) {
                        UnityEngine.Debug.LogError(url + "\nTimed Out: " + request.State);
                    } else if (request.Response == null) {
                        UnityEngine.Debug.LogError(url + "\n" + request.Exception.Message);
                    } else {
                        UnityEngine.Debug.LogError(url + "\nStatus code: " + request.Response.StatusCode + " Status text:" + request.Response.DataAsText);
                    }
                }
            }

            // Counts each failed pass: timeouts, exceptions without a status, and 400.
            attemptID++;

            // Shown again on each later failure, so it stays up while the retries continue.
            if (attemptID >= networkIconLimit) {
                GetInstance<PMNetworkIndicator>(true, true);
            }

            if (attemptID < maxRetries) {
                UnityEngine.Debug.LogWarning("Trying again: "+attemptID);
            }
        }

        // only invalidate the client session if we tried all the way through, otherwise
        // they might be experiencing intermittent connectivity.
        if (attemptID == maxRetries) {
            deviceAuthed = false;
            playerAuthed = false;
        }
	}

	/// <summary>
	/// Posts a form without a hash: it waits for any device login and any other simple post, then
	/// adds a timestamp and attempt number on each pass. As in httpSimpleGet, only an attempt with
	/// neither an exception nor a response is retried.
	/// </summary>
	public static IEnumerator httpSimplePost(URLPair url, WWWForm form) {
		if (!instance.online || !instance.canTalk) {
			yield break;
		}

        yield return PMStaticCoroutineInstance.Instance.StartCoroutine(WaitForConnection());

        // wait for session to login if it's not already
        while (deviceLoginPending || pendingSimplePost) {
            yield return 0;
        }

        pendingSimplePost = true;

        int attemptID = 0;

        while (attemptID < maxRetries) {
            // AddField appends rather than replaces, so each retry adds another timestamp and
            // attemptID to the same form.
            form.AddField("timestamp", DateTimeToServerTime(PMCore.UTCNow()).ToString());
            form.AddField("attemptID", attemptID.ToString());

            if (UnityEngine.Debug.isDebugBuild) {
                string postText = BuildPostString(form);
                UnityEngine.Debug.Log("SIMPLE REQUEST:" + postText);
            }

            var request = new BestHTTP.HTTPRequest(new System.Uri(url.url), url.ip, BestHTTP.HTTPMethods.Post);
            request.Timeout = TimeSpan.FromSeconds(requestTimeout);
            request.ConnectTimeout = TimeSpan.FromSeconds(connectTimeout);
            request.DisableCache = true;
            request.SetFields(form);
            request.Send();

            while (request.State == BestHTTP.HTTPRequestStates.Processing || request.State == BestHTTP.HTTPRequestStates.Queued) {
                yield return 0;
            }

            if (request.Exception != null) {
                break;
            }

            bool validResponse = request.Response != null && request.Response.StatusCode == 200;
            if (validResponse) {
                if (UnityEngine.Debug.isDebugBuild) {
                    UnityEngine.Debug.Log("SIMPLE POST (" + url + "): " + Environment.NewLine + request.Response.DataAsText);
                }

                break;
            } else if (request.Response != null && request.Response.StatusCode != 200) {
                if (UnityEngine.Debug.isDebugBuild) {
                    UnityEngine.Debug.LogError("SIMPLE POST (" + url + ")\nStatus code: " + request.Response.StatusCode + " Status text:" + request.Response.DataAsText);
                }
                break;
            }
            
            attemptID++;
            UnityEngine.Debug.LogWarning("Trying again: " + attemptID);
        }

        // Reached on every exit after the flag was taken, so queued simple posts can go ahead.
        pendingSimplePost = false;
	}

	/// <summary>
	/// Hashed POST used by TalkToServer and by both login steps. Each attempt appends a timestamp,
	/// the attempt number and a post_hash over the sorted fields. On success, ParseRequestID and
	/// then ParseMeta run before result. Error handling mirrors httpGet, plus a device-not-allowed
	/// case that opens the update dialog.
	/// </summary>
	public IEnumerator httpPost<T>(URLPair url, WWWForm form, Action<T> result, bool hasStats = true, Action beforeStats = null, Action<string> unhandledError = null, float forceDelay = 0) where T : httpResponseBase {
		if (!instance.online || !instance.canTalk) {
			yield break;
		}

        yield return StartCoroutine(WaitForConnection());

        // Added once, before the retries, so every attempt sends the same request id.
        form.AddField("request_id", requestID.ToString());

        int attemptID = 0;

        while (attemptID < maxRetries) {
            form.AddField("timestamp", DateTimeToServerTime(PMCore.UTCNow()).ToString());
            form.AddField("attemptID", attemptID.ToString());
            // The hash covers the sorted fields without post_hash, with the newest timestamp and
            // attemptID; the post_hash from an earlier pass remains in the form as well.
            form.AddField("post_hash", BuildPostHash(BuildPostString(form)));

            var request = new BestHTTP.HTTPRequest(new System.Uri(url.url), url.ip, BestHTTP.HTTPMethods.Post);
            request.Timeout = TimeSpan.FromSeconds(requestTimeout);
            request.ConnectTimeout = TimeSpan.FromSeconds(connectTimeout);
            request.DisableCache = true;
            request.SetFields(form);
            request.Send();

            while (request.State == BestHTTP.HTTPRequestStates.Processing || request.State == BestHTTP.HTTPRequestStates.Queued) {
                yield return 0;
            }

            if (request.State == BestHTTP.HTTPRequestStates.Error) {
                UnityEngine.Debug.Log(request.Exception.Message);
                if (request.Exception.Message == "The authentication or decryption has failed.") {
                    attemptID = maxRetries;
                }
            }

            bool timedOut = request.State == BestHTTP.HTTPRequestStates.ConnectionTimedOut || request.State == BestHTTP.HTTPRequestStates.TimedOut;
            bool validResponse = request.State == BestHTTP.HTTPRequestStates.Finished && request.Response.StatusCode == 200;

            // Stamped after every attempt, failed or not.
            lastRequest = System.DateTime.Now.Ticks;

            if (validResponse) {
                // success
                ReleaseInstance<PMNetworkIndicator>();

                if (forceDelay > 0f) {
                    yield return new WaitForSeconds(forceDelay);
                }

                if (instance.ShowDebug && UnityEngine.Debug.isDebugBuild) {
                    UnityEngine.Debug.Log("POST (" + url + "): " + Environment.NewLine + request.Response.DataAsText);
                }
                
                T response = null;
                yield return StartCoroutine(ExecuteOnSideThread(() => {
                    response = JsonReader.Deserialize<T>(request.Response.DataAsText);
                }));

                if (response != null) {
                    // The request id is taken before ParseMeta and whatever the status, so even a
                    // refused reply moves requestID on.
                    ParseRequestID(url.url, response);
                    ParseMeta(url.url, response.meta, hasStats, beforeStats);

                    if (result != null) {
                        result.Invoke(response);
                    }
                }

                yield break;
            } else if (request.Response != null && request.Response.StatusCode != 200 && request.Response.StatusCode != 400) {
                ReleaseInstance<PMNetworkIndicator>();
                
                if (UnityEngine.Debug.isDebugBuild) {
                    UnityEngine.Debug.LogError(url + "\nStatus code: " + request.Response.StatusCode + " Status text:" + request.Response.DataAsText);
                }

                if (request.Response.StatusCode == 401) {
                    if (request.Response.DataAsText.Contains("Disabled User Account") || request.Response.DataAsText == "Invalid User Session") {
                        deviceAuthed = false;
                        instance.canTalk = false;
                        GetInstance<PMAccountError>(true, true);
                    } else if (request.Response.DataAsText.Contains("Device Not Allowed To Login")) {
                        instance.canTalk = false;
                        // The body is split on "url:"; exactly two parts give the trimmed tail as
                        // the link, so "Device Not Allowed To Login url: X" yields "X". Any other
                        // count gives an empty link.
                        var data = request.Response.DataAsText.Split(new string[] {"url:"}, StringSplitOptions.None);
                        if (data.Length == 2) {
                            instance.StartCoroutine(DelayedShowUpdateDialog(data[1].Trim()));
                        } else { 
                            instance.StartCoroutine(DelayedShowUpdateDialog(string.Empty));
                        }
                    } else if (request.Response.DataAsText == "Expired User Session") {
                        instance.StartCoroutine(DelayedShowExpiredDialog(false));
                    } else if (request.Response.DataAsText == "Invalid Device Session") {
                        deviceAuthed = false;
                        if (unhandledError != null) {
                            unhandledError.Invoke("RELOGIN");
                        }
                    }
                } else if (request.Response.StatusCode == 503) {
                    deviceAuthed = false;
                    if (unhandledError != null) {
                        unhandledError.Invoke(request.Response.StatusCode.ToString());
                    }
                } else {
                    if (unhandledError != null) {
                        unhandledError.Invoke(request.Response.StatusCode.ToString());
                    }
                }

                playerAuthed = false;
                yield break;
            } else {
                if (UnityEngine.Debug.isDebugBuild) {
                    if (timedOut) {
                        UnityEngine.Debug.LogError(url + "\nTimed Out: " + request.State);
                    } else if (request.Response == null) {
                        UnityEngine.Debug.LogError(url + "\n" + request.Exception.Message);
                    } else {
                        UnityEngine.Debug.LogError(url + "\nStatus code: " + request.Response.StatusCode + " Status text:" + request.Response.DataAsText);
                    }
                }
            }

            attemptID++;

            if (attemptID >= networkIconLimit) {
                GetInstance<PMNetworkIndicator>(true, true);
            }

            if (attemptID < maxRetries) {
                UnityEngine.Debug.LogWarning("Trying again: "+attemptID);
            }
        }

        // only invalidate the client session if we tried all the way through, otherwise
        // they might be experiencing intermittent connectivity.
        if (attemptID == maxRetries) {
            deviceAuthed = false;
            playerAuthed = false;
        }
	}

	/// <summary>
	/// Hashes the UTF-8 bytes and writes each byte as two lowercase hex digits, so 10 becomes "0a";
	/// a SHA-256 result is 64 characters and an MD5 result 32.
	/// </summary>
	public static string ComputeHash(string input, HashAlgorithm algorithm) {
		Byte[] inputBytes = Encoding.UTF8.GetBytes(input);
		Byte[] hashedBytes = algorithm.ComputeHash(inputBytes);
		var sb = new StringBuilder();
	    foreach (var b in hashedBytes)
        {
            sb.Append(b.ToString("x2").ToLower());
        }
        return sb.ToString();
	}

	public static string Encode(string src) {
		return src;
    }
	public static string Decode(string src) {
		return src;
    }

    /// <summary>
    /// Auto-reset: each Set wakes the side thread for one task.
    /// </summary>
    private EventWaitHandle waitForTask = new EventWaitHandle(false, EventResetMode.AutoReset);

    /// <summary>
    /// On "ok", result gets data, or a fresh T when data is null, so callers never receive null;
    /// onSuccess runs after result. Any other status logs in debug builds and passes status_reason
    /// to onFailure.
    /// </summary>
    private void CheckResponse<T>(httpResponse<T> response, Action<T> result, Action onSuccess, Action<string> onFailure) where T : new() {
        if (response.meta.status == "ok") {
            if (result != null) {
                if (response.data != null) {
                    result.Invoke(response.data);
                } else {
                    result.Invoke(new T());
                }
            }
            if (onSuccess != null) {
                onSuccess.Invoke();
            }
        } else {
            if (UnityEngine.Debug.isDebugBuild) {
                UnityEngine.Debug.LogError(response.meta.status + ": " + response.meta.status_reason);
            }
            if (onFailure != null) {
                onFailure.Invoke(response.meta.status_reason);
            }
        }
    }

    private System.Threading.Thread sideThread;
    private Action doOnSideThread;
    /// <summary>
    /// 0 when idle, 1 while a task is queued or running; every read and write goes through
    /// Interlocked.
    /// </summary>
    private long sideThreadState = 0;
    /// <summary>
    /// Message of the last exception thrown by a side-thread task; ExecuteOnSideThread logs it on
    /// the main thread and clears it.
    /// </summary>
    private string taskError;

    /// <summary>
    /// With no stored key an empty key is sent, the same login that AnonymousLogin makes.
    /// </summary>
    protected virtual IEnumerator AttemptLogin() {
        // check for tokenkey, regardless of stored id
        yield return StartCoroutine(LoginUserKey(PMPlayerPrefs.HasKey("tokenkey") ? Decode(PMPlayerPrefs.GetString("tokenkey", null)) : string.Empty, null, null));
    }

    private bool checkingPlayer = false;
    protected IEnumerator CheckPlayer() {
        if (!online) {
            yield break;
        }
        
        // A second caller that arrives while a check is running returns at once, without waiting
        // for the first.
        if (!playerAuthed && !sessionExists && !checkingPlayer) {
            checkingPlayer = true;
            while (true) {
                yield return StartCoroutine(AttemptLogin());

                // A failed login while canTalk is still set opens the no-connection dialog and
                // tries again once it closes; if canTalk was cleared, the loop ends with the
                // player unauthed.
                if (!playerAuthed && canTalk) {
                    bool loadingDialog = InstanceExists<PMLoadingIndicator>();
                    ReleaseInstance<PMLoadingIndicator>();

                    GetInstance<PMNoConnection>(true, true);
                    while (InstanceExists<PMNoConnection>()) {
                        yield return 0;
                    }

                    // The loading indicator is hidden behind the dialog and brought back
                    // afterward, but only if it was up before.
                    if (loadingDialog) {
                        GetInstance<PMLoadingIndicator>(true, true);
                    }
                } else {
                    break;
                }
            }

            checkingPlayer = false;
        }
    }
	
    /// <summary>
    /// Sends one game call. It waits for any POST in flight, ensures the player is logged in,
    /// attaches read message ids and processed event ids, and then uses httpPost when there is a
    /// form and httpGet when there is not. An invalid device session makes it start over. Any other
    /// empty reply fails and clears both auth flags. A reply goes through CheckResponse after a
    /// second login check.
    /// </summary>
    public IEnumerator TalkToServer<T>(string url, WWWForm form, string errorMsg = null, Action<T> result = null, Action onSuccess = null, Action<string> onFailure = null, Action beforeStats = null, float forceDelay = 0) where T : new() {
		if (!instance.online || !instance.canTalk || string.IsNullOrEmpty(url)) {
			yield break;
		}

        // Waits for any POST in flight before checking login.
        while (pendingRequest) {
            yield return 0;
        }

            // Check network connection and reconnect when its back
            yield return StartCoroutine(CheckPlayer());
            // Without an authed player the call fails at once and nothing is sent.
            if (!playerAuthed) {
                if (onFailure != null) {
                    onFailure.Invoke("player not authed");
                }
                yield break;
            }
        
        // Add player message ids
        if (PMPlayerMessage.messagesViewed.Count > 0) {
            // A form is created only when there is something to report, so a bare call with
            // nothing to report stays a GET.
            if (form == null) form = new WWWForm();
                
            form.AddField("player_messages_read", BuildMessageString());
        }
        // Zero or more is the id to report as read; a negative value sends nothing.
        if (PMPlayerMessage.systemMessagesViewed >= 0) {
            if (form == null) form = new WWWForm();
                
            form.AddField("system_message_read", PMPlayerMessage.systemMessagesViewed.ToString());
        }

        // Add game events
        if (PMGameEvents.eventsViewed.Count > 0) {
            if (form == null) form = new WWWForm();
                
            form.AddField("game_events_processed", PMGameEvents.BuildEventsString());
            // Both lists are emptied as soon as the ids are in the form, before the server has
            // answered.
            PMGameEvents.eventsViewed.Clear();
            PMGameEvents.eventQueue.Clear();
        }

        // Waits again because another call may have taken the flag during CheckPlayer, then claims
        // it for this POST.
        if (form != null) {
            while (pendingRequest) {
                yield return 0;
            }
            pendingRequest = true;
        }

        string errorCode = null;
        httpResponse<T> response = null;
        if (form != null) {
            // hasStats is always true, so each reply updates stats; the error callback keeps the
            // code so that RELOGIN can be told apart below.
            yield return StartCoroutine(httpPost<httpResponse<T>>(BuildURL(url), form,
                    (value) => { response = value; },
                    true, 
                    beforeStats,
                    (value) => { errorCode = value; },
                forceDelay));
        } else {
            // The GET path passes no beforeStats.
            yield return StartCoroutine(httpGet<httpResponse<T>>(BuildURL(url),
                (value) => { response = value; },
                true, 
                (value) => { errorCode = value; },
            forceDelay));
        }

        if (response == null) {
            if (errorMsg != null && UnityEngine.Debug.isDebugBuild) {
                UnityEngine.Debug.LogError(errorMsg);
            }
            
            // handle case of "invalid device session"
            if (errorCode == "RELOGIN") {
                // The flag is released before starting over, since the new call waits for it.
                if (form != null) {
                    pendingRequest = false;
                }
                // Starts over as a new coroutine with the same form, which already holds this
                // attempt's fields, and with no forced delay.
                StartCoroutine(TalkToServer<T>(url, form, errorMsg, result, onSuccess, onFailure, beforeStats, 0f));
                yield break;
            } else {
                if (onFailure != null) {
                    onFailure.Invoke("null response");
                }

                // Any other empty reply clears both auth flags, so the next call runs the full
                // login.
                deviceAuthed = false;
                playerAuthed = false;
                if (form != null) {
                    pendingRequest = false;
                }
                yield break;
            }
        }

        if (form != null) {
            pendingRequest = false;
        }
        
        // Check network connection and reconnect when its back
        yield return StartCoroutine(CheckPlayer());
            // Another call may have cleared playerAuthed in the meantime; CheckPlayer then logs in
            // again before the result is handed on.
            if (!playerAuthed) {
                if (onFailure != null) {
                    onFailure.Invoke("player not authed");
                }
                if (form != null) {
                    pendingRequest = false;
                }
                yield break;
            }
            // The pendingRequest flag was released above, before the second login check.
            CheckResponse(response, result, onSuccess, onFailure);
    }

	/// <summary>
	/// Resolves each distinct URL to all of its addresses, one pair per address, keeps a URL that
	/// cannot be resolved without an address, and replaces serverList with the result in random
	/// order. Dns.GetHostAddresses blocks while it resolves; the coroutine yields a frame after
	/// each URL.
	/// </summary>
	private IEnumerator DnsServerLookup() {
        List<URLPair> lookupResult = new List<URLPair>();

		foreach (URLPair url in serverList) {
			// An earlier lookup left one entry for each address of a URL. Each URL is looked up once,
			// or the list would multiply with every login.
			if (lookupResult.Any(item => item.url == url.url)) {
				continue;
			}
			Uri uri = new Uri(url.url);
			IPAddress[] addresses = null;
			try {
				addresses = Dns.GetHostAddresses(uri.Host);
			} catch (System.Net.Sockets.SocketException) {
				// A host that cannot be resolved, as when the device is offline, keeps its plain URL.
			}

            // A URL with three addresses becomes three pairs with the same url, so GetSessionSalt
            // can try each address in turn.
            if (addresses != null) {
                foreach (var address in addresses) {
                    lookupResult.Add(new URLPair(url.url, address.ToString()));
                }
			} else {
				lookupResult.Add(new URLPair(url.url));
			}

            yield return 0;
		}
        
        // Shuffle the results
        serverList = lookupResult.OrderBy(item => UnityEngine.Random.value).ToArray();

		// serverID is not changed here; GetSessionSalt puts it back in range after the new list
		// arrives.
		yield return 0;
	}

    /// <summary>
    /// Repeats until a salt is fetched: each round looks up the servers again and tries each entry
    /// once, and if all fail it shows the no-connection dialog and waits for it to close before the
    /// next round.
    /// </summary>
    private IEnumerator GetSessionSalt() {
        bool loadingDialog = false;
        while(true) {
            while (InstanceExists<PMNoConnection>()) {
                yield return 0;
            }
            if (loadingDialog) {
                GetInstance<PMLoadingIndicator>(true, true);
            }

            yield return StartCoroutine(DnsServerLookup());

            // The new list can be shorter, so an index out of range starts over at 0.
            if (serverID < 0 || serverID >= serverList.Length) {
                serverID = 0;
            }

            int originalID = serverID;
            bool hasError;
            
            // Tries each entry once, round robin from the current one: with three entries and
            // serverID 1 it tries 1, 2 and 0, and stops on coming back to 1.
            do {
                if (UnityEngine.Debug.isDebugBuild) {
                    UnityEngine.Debug.Log("Trying server:" + serverList[serverID]);
                }
                hasError = false;
                
                sessionSalt = null;

                // sessionSalt is set only when the GET returns a body, and it is reset to null
                // before each try, so a salt from an earlier try cannot count as success.
                yield return StartCoroutine(httpSimpleGet(PMNetworkCore.BuildURL("o/device_salt.php"), value => { sessionSalt = value.Trim(); }));

                if (sessionSalt == null) {
                    UnityEngine.Debug.LogError("Null response from server");
                    hasError = true;
                }

                if (hasError) {
                    serverID = (serverID + 1) % serverList.Length;
                    if (serverID == originalID) {
                        break; // checked all the ip addresses already
                    }
                }
            } while (hasError);

            // When every entry failed, the loading indicator is put aside and the no-connection
            // dialog opens; the next round waits for the dialog and brings the indicator back if
            // it was up.
            if (hasError) {
                loadingDialog = InstanceExists<PMLoadingIndicator>();
                ReleaseInstance<PMLoadingIndicator>();

                GetInstance<PMNoConnection>(true, true);
            } else {
                break;
            }
        }

        if (UnityEngine.Debug.isDebugBuild) {
            UnityEngine.Debug.Log("Chose server:" + serverList[serverID]);
        }

        // The loop above only exits with a salt, so this log is reached only when something else
        // cleared it meanwhile.
        if (sessionSalt == null) {
            UnityEngine.Debug.LogError("Failed to get session salt");
        }   
    }

    /// <summary>
    /// Logs the device in with the salt: the device hash, salt, app id, device id and instance id
    /// go to the device login endpoint, and deviceAuthed follows the reply status.
    /// </summary>
    private IEnumerator PostDeviceLogin() {
        if (sessionSalt == null) {
            yield break;
        }

        // MD5 of the salt followed by appID, as 32 hex digits; it changes with every new salt.
        deviceHash = ComputeHash(sessionSalt + appID, new MD5CryptoServiceProvider());

        WWWForm form = new WWWForm();
        form.AddField("id", slotsID);
        form.AddField("pass", deviceHash);
        form.AddField("salt", sessionSalt);
        form.AddField("appID", appID);
        form.AddField("udid", DeviceID.DeviceIDValue);
        form.AddField("instance_id", instanceID);

        httpResponse<httpGenericData> response = null;
        // hasStats is false, so ParseMeta reads only the notification flag, player id, info and
        // flags, and no stats.
        yield return StartCoroutine(httpPost<httpResponse<httpGenericData>>(PMNetworkCore.BuildURL("o/login_d.php"), form, (value) => { response = value; }, false));

        if (response == null) {
            UnityEngine.Debug.LogError("Failed to login device. Null response from server");
            // Clearing the salt makes LoginDevice show the no-connection dialog and run both steps
            // again.
            sessionSalt = null;
            yield break;
        } else {
            // A non-ok status keeps the salt, so LoginDevice stops with deviceAuthed false instead
            // of retrying.
            if (response.meta.status == "ok") {
                if (response.data != null) {
                    slotsVersion = response.data["version"];
                }
                deviceAuthed = true;
            } else {
                deviceAuthed = false;
            }
        }
    }

    /// <summary>
    /// Fetches a salt and logs the device in, repeating both steps behind the no-connection dialog
    /// while the salt comes back null and canTalk is still set.
    /// </summary>
    public IEnumerator LoginDevice() {
        if (!online) {
            // With online false the device is marked authed without contacting a server.
            deviceAuthed = true;
            yield break;
        }

        if (!canTalk) {
            yield break;
        }

        // Set before waiting, so no new simple post starts while the device logs in.
        deviceLoginPending = true;
        while (pendingSimplePost) {
            yield return 0;
        }

            while(true) {
                deviceAuthed = false;
            
                yield return StartCoroutine(GetSessionSalt());
                yield return StartCoroutine(PostDeviceLogin());

                // Only a null salt loops; a device login refused with a non-ok status keeps the
                // salt and ends here with deviceAuthed false.
                if (sessionSalt == null && canTalk) {
                    bool loadingIndicator = InstanceExists<PMLoadingIndicator>();
                    ReleaseInstance<PMLoadingIndicator>();

                    GetInstance<PMNoConnection>(true, true);
                    while (InstanceExists<PMNoConnection>()) {
                        yield return 0;
                    }
                    if (loadingIndicator) {
                        GetInstance<PMLoadingIndicator>(true, true);
                    }
                } else {
                    break;
                }
            }
        
            deviceLoginPending = false;
    }

    protected virtual IEnumerator RetrieveUserData() {
        yield break;
    }

    /// <summary>
    /// Removes the stored token key, player id, the key named by PMEULAScreen.version and the saved
    /// game values, then saves.
    /// </summary>
    protected void ResetPreferences() {
        PMPlayerPrefs.DeleteKey("tokenkey");
        PMPlayerPrefs.DeleteKey("id");
        PMPlayerPrefs.DeleteKey(PMEULAScreen.version);
        PMPlayerPrefs.DeleteKey("HighScore");
        PMPlayerPrefs.DeleteKey("balance");
        PMPlayerPrefs.DeleteKey("bet");
        PMPlayerPrefs.DeleteKey("thumbnail");
        PMPlayerPrefs.DeleteKey("UpdateMessages");
        PMPlayerPrefs.Save();
    }

    /// <summary>
    /// Compares the id saved at the last login with the id ParseMeta has just set. A different
    /// player wipes the saved preferences and drops that player's cached thumbnail. In either case
    /// the connect prompt opens when the account is not both connected and logged in, but for the
    /// same player only if it has not been shown already.
    /// </summary>
    protected void CheckPrefsReset() {        
        string id = PMPlayerPrefs.GetString("id", null);
        if (id != PMSharedData.currentPlayerID) {
            ResetPreferences();
            
            if (PMSharedData.thumbnailCache.ContainsKey(PMSharedData.currentPlayerID)) {
                PMSharedData.thumbnailCache.Remove(PMSharedData.currentPlayerID);
            }

            if (!PMSharedData.connectedToFB || !PMSharedData.loggedInToFB) {
                GetInstance<PMFBConnect>(true, true);
            }
        } else if (!PMSharedData.connectedToFB || !PMSharedData.loggedInToFB) {
            if (!PMFBConnect.alreadyShowed) {
                GetInstance<PMFBConnect>(true, true);
            }
        }
    }

    /// <summary>
    /// Opens the shop with a fade when the player is authed, both the balance and the last win are
    /// zero, and the shop is not already open.
    /// </summary>
    protected void VerifyBalance(double value) {
        if (!playerAuthed) {
            return;
        }

        if (PMSharedData.playerBalance == 0 && PMSharedData.playerWin == 0f && !InstanceExists<PMShopScreen>()) {
            PMShopScreen.userRequest = false;
            PMTransition.CreateTransition<PMFadeTransition, PMShopScreen>(null);
        }
    }
    
    /// <summary>
    /// Logs in again with the stored key and force_login set, after one frame and after any POST in
    /// flight; with no stored key it does nothing.
    /// </summary>
    public IEnumerator ForceKeyLogin() {
        yield return 0;

        while (pendingRequest) {
            yield return 0;
        }

        if (PMPlayerPrefs.HasKey("tokenkey")) {
	        yield return StartCoroutine(LoginUserKey(Decode(PMPlayerPrefs.GetString("tokenkey", null)), null, null, true, false));
        }
    }
	
	/// <summary>
	/// playerAuthed is cleared first, so the empty-key login runs unless sessionExists is set, in
	/// which case onSuccess runs without a login. After a login, onSuccess runs only if the player
	/// was authed.
	/// </summary>
	public IEnumerator AnonymousLogin(Action onSuccess = null) {
		playerAuthed = false;
		
		if (!playerAuthed && !sessionExists) {
            while (pendingRequest) {
                yield return 0;
            }
            yield return StartCoroutine(LoginUserKey(string.Empty, null, null));
			if (playerAuthed && onSuccess != null) {
				onSuccess.Invoke();
			}
		} else if (onSuccess != null) {
            onSuccess.Invoke();
        }

    }

    /// <summary>
    /// Lets only one LoginUserKey run at a time.
    /// </summary>
    private bool loggingIn = false;
	/// <summary>
	/// Logs the player in with a token key, an empty key giving the same login that AnonymousLogin
	/// makes. On "ok" it saves the new key and player id, marks the player authed and loads user
	/// data. On "force login needed" it sets sessionExists and opens the expired dialog.
	/// </summary>
	public IEnumerator LoginUserKey(string tokenkey, Action onSuccess, Action onFailure, bool forced = false, bool logout = false) {
        // The indicator opens before waiting for any other login to finish.
        GetInstance<PMLoadingIndicator>(true, true);
            while (loggingIn) {
                yield return 0;
            }
            loggingIn = true;

            // The device stage comes first; if it still fails, the player login is not attempted.
            if (!deviceAuthed) {
                yield return StartCoroutine(LoginDevice());
            }

            if (!deviceAuthed) {
                ReleaseInstance<PMLoadingIndicator>();
                UnityEngine.Debug.LogError("Device unauthorized");
                loggingIn = false;
                yield break;
            }

            playerAuthed = false;

            // Kept to tell whether ParseMeta switched to another player during the post.
            string oldPlayerID = PMSharedData.currentPlayerID;

            WWWForm form = new WWWForm();
            form.AddField("udid", DeviceID.DeviceIDValue);
                // An empty key asks the server for a login without a stored key, as AnonymousLogin
                // does.
                form.AddField("device_player_key", tokenkey);
            form.AddField("force_login", forced ? "true" : "false");
            form.AddField("logout", logout ? "true" : "false");
		    httpResponse<DeviceKeyData> response = null;
            // This reply carries stats, and beforeStats clears the level name before they are
            // applied.
            yield return StartCoroutine(httpPost<httpResponse<DeviceKeyData>>(PMNetworkCore.BuildURL("d/login_device_player_key.php"), form, (value) => { response = value; }, true, 
                    () => { PMSharedData.currentLevel.Value = string.Empty; }));

		    if (response == null) {
			    UnityEngine.Debug.LogError("Failed to login user. Null response from server");
                deviceAuthed = false;
                playerAuthed = false;
                loggingIn = false;
                yield break;
		    } else {
			    if (response.meta.status == "ok") {
                    sessionExists = false;
                    // Runs before the new id is saved, since it compares the saved id with the new
                    // one.
                    CheckPrefsReset();
                    tokenKey = response.data.auth.device_player_key;
                    PMPlayerPrefs.SetString("tokenkey", Encode(tokenKey));
                    PMPlayerPrefs.SetString("id", PMSharedData.currentPlayerID);
                    PMPlayerPrefs.Save();

                    playerAuthed = true;

                    // When the id is unchanged, listeners are notified by hand, since ParseMeta
                    // wrote back the same value.
                    if (oldPlayerID == PMSharedData.currentPlayerID)
                        PMSharedData.currentPlayerID.UpdateListeners();

				    // The base RetrieveUserData does nothing; derived classes load their data here
				    // before the balance check.
				    yield return StartCoroutine(RetrieveUserData());
				    VerifyBalance(0.0);

				    if (onSuccess != null) {
					    onSuccess.Invoke();
				    }
			    } else {
                    playerAuthed = false;
                    // Compared without case; sessionExists then keeps CheckPlayer and
                    // AnonymousLogin from logging in on their own, and the expired dialog opens
                    // with its login failure flag set.
                    if (response.meta.status_reason != null && response.meta.status_reason.ToLower() == "force login needed") {
                        sessionExists = true;
                        instance.StartCoroutine(DelayedShowExpiredDialog(true));
                    }
				    if (onFailure != null) {
					    onFailure.Invoke();
				    }
			    }
		    }
            ReleaseInstance<PMLoadingIndicator>();
        
            loggingIn = false;
 	}

	/// <summary>
	/// Starts the side thread before anything can request, then sets the static instance and
	/// registers the message and event handlers.
	/// </summary>
	protected override void Awake() {
        InitSideThread();
        Analytics.setPlayerPref_disableAnalyticsByUserOptOut(true);

		Application.targetFrameRate = 60;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
        base.Awake();
        instance = this;
        // Clears the static flag, so this component does not wait on a flag left set by an earlier
        // one.
        pendingRequest = false;

        // Handlers run for the messages and events that ParseMessages and ParseEvents queue.
        PMPlayerMessage.RegisterHandler(PMLevelProgressTALLALOR.HandleMessage);
        PMPlayerMessage.RegisterHandler(PMJackpotWonSmall.HandleMessage);
        PMPlayerMessage.RegisterHandler(PMMysteryJackpotWon.HandleMessage);

        PMGameEvents.RegisterHandler(PMJackpotWon.HandleEvent);
        PMGameEvents.RegisterHandler(PMNewHighscore.HandleEvent);

        PMTransition.InitBuffers();
	}

    ///////////////////// SIDE THREAD STUFF //////////////////////////
    private void UpdateSideThread() {
        // This loops while the component has not been destroyed; Unity's object truth test turns
        // false after destruction. It waits on the auto-reset handle until ExecuteOnSideThread
        // signals, waking each second to see whether the component is gone.
        while (this) {
            if (!waitForTask.WaitOne(1000)) {
                continue;
            }

            try {
                if (doOnSideThread != null) {
                    doOnSideThread.Invoke();
                }
            } catch (Exception e) {
                taskError = e.Message;
            }

            // Resetting the state releases the wait in ExecuteOnSideThread, and it is reset even
            // when the task threw.
            Interlocked.Exchange(ref sideThreadState, 0);
        }
    }

    /// <summary>
    /// Starts at most one side thread per component; later calls do nothing.
    /// </summary>
    private void InitSideThread() {
        if (sideThread != null) {
            return;
        }

        sideThread = new System.Threading.Thread(UpdateSideThread);
        sideThread.Start();
    }

    /// <summary>
    /// Waits for any earlier task to finish, claims the state, hands over the task and wakes the
    /// thread, then polls each frame until the thread resets the state. A message from a task that
    /// threw is logged here, on the main thread.
    /// </summary>
    private IEnumerator ExecuteOnSideThread(Action task) {
        while (Interlocked.Read(ref sideThreadState) > 0) {
            yield return 0;
        }
        Interlocked.Exchange(ref sideThreadState, 1);

        // The task is set only after the state is claimed, so a running task is never replaced.
        doOnSideThread = task;
        waitForTask.Set();

        // wait for execution on side-thread to complete before continuing
        while (Interlocked.Read(ref sideThreadState) > 0) {
            yield return 0;
        }

        if (taskError != null) {
            UnityEngine.Debug.LogError(taskError);
            taskError = null;
        }
    }


    /// <summary>
    /// Data part of the player key login reply; LoginUserKey saves auth.device_player_key as the
    /// new token key.
    /// </summary>
    public class DeviceKeyData
    {
        public DevicePlayerKey auth;

        public class DevicePlayerKey {
            public string player_id;
            public string device_player_key;
        }
    }
}
