using System;
using System.Collections.Generic;
using UnityEngine;

//=============================================================================
// GLOBAL GAME DATA (used for transfer)
//=============================================================================

public class PMSharedData : MonoBehaviour
{
	public static bool gameTypeSS = false;
	public static string finishPreviousSpinGamble = null;
	public static string nextGamble = null;

    public static FetchReelsets GetAllReelsets;
    public static FetchReelsets GetAllActiveReelsets;

    /// <summary>
    /// Observable values notify their registered listeners; plain static fields do not, so UI bound
    /// to them must poll.
    /// </summary>
    public static PMSharedBool refreshPlayerInfo = new PMSharedBool(false);
    public static PMSharedString currentPlayerID = new PMSharedString(null);
    public static PMSharedString currentPlayerName = new PMSharedString(String.Empty);
    public static PMSharedString fullPlayerName = new PMSharedString(String.Empty);
    
    public static bool connectedToFB = false;
    public static bool loggedInToFB = false;

    /// <summary>
    /// PMPlayerProgress fills its bar with currentPoints / pointsNeeded.
    /// </summary>
    public static PMSharedLong currentPoints = new PMSharedLong(0);
    public static PMSharedLong pointsNeeded = new PMSharedLong(0);
    public static PMSharedString currentLevel = new PMSharedString(String.Empty);
    /// <summary>
    /// PMPlayerProgress expects a value like "word N", splitting on the space, or empty when there
    /// is no next level.
    /// </summary>
    public static PMSharedString nextLevel = new PMSharedString(String.Empty);
    
    public static PMSharedString notificationFlags = new PMSharedString(string.Empty);

	public static bool useAppLovin = false;
	public static bool useAppsFlyer = false;

    public static PMSharedDouble playerBalance = new PMSharedDouble(0);
    /// <summary>
    /// PMPlayerWin reads this on every change, ignoring the value passed in, and shows a zero as an
    /// immediate reset.
    /// </summary>
    public static PMSharedFloat playerWin = new PMSharedFloat(0);
    public static PMSharedFloat playerMaxBet = new PMSharedFloat(0);
    public static bool instantBalance = true;
    public static bool autoPlay = false;
    public static PMSharedBool canGamble = new PMSharedBool(false);

	// maxicash
	public static PMSharedFloat[] maxiCash =
	{
		new PMSharedFloat(1000),
		new PMSharedFloat(10000),
		new PMSharedFloat(25000),
		new PMSharedFloat(100000)
	};

	// ui state
	public static string lastSpinType = null; // preserve special-case state, e.g. fg-start (transient)
	public static int lastSpinLines = 0;
	public static float pendingBet = 0;			// track bet while server solves spin request
	public static float pendingWin = 0;			// track win while feature is active
	public static float pendingWinSS = 0;		// skipping gamble track win for SS fix in PMPlayerWin.cs
	
	public static float winMultiplier = 1; 		// multiplier when paytable is up

	public static PMSharedBool reelsPending = new PMSharedBool(false);		// skip reel stop animations while is in essence simulated
	public static string pendingReels = null;							// modifies current reels during feature (usually toggling wilds)
	public static string currentReels = null;							// 2-letter format, copy from KeyService fetch
	public static int lastActivePaylines = 0;							// track how many found paylines are displayed, allows looping while updating info
	public static PMSharedFloat lastTotalBet = new PMSharedFloat(0);	// track remaining total balance

	public static float highestScore = 0;

	// aggregate bonus support
	public class PlayerBonusData
	{
		public bool ready;
		public float balance;
		public float max;
		public float per_hour;
	}
	
	public class DailyBonusData
	{
		public bool ready;
		public long ready_time;
		public string multiplier;
		public int days_consecutive;		
		public Dictionary<string, string> coins;
		public Dictionary<string, string> multipliers;
	}
	
	public class JackpotZoneData
	{
		public float balance;
		public long time_left;
	}
	
	public class MiniGameBonusData
	{
		public bool ready;
		public long ready_time;
		public int multiplier;
		public Dictionary<string, object> games;
	}
	
	public static PMSharedValue<PlayerBonusData> playerBonusData = new PMSharedValue<PlayerBonusData>(new PlayerBonusData());
	/// <summary>
	/// Starts as null, unlike the other bonus values, so readers must check for null.
	/// </summary>
	public static PMSharedValue<DailyBonusData> dailyBonusData = new PMSharedValue<DailyBonusData>(null);
	public static PMSharedValue<MiniGameBonusData> miniBonusData = new PMSharedValue<MiniGameBonusData>(new MiniGameBonusData());
    public static PMSharedValue<JackpotZoneData> jackpotZoneData = new PMSharedValue<JackpotZoneData>(new JackpotZoneData());

    // thumbs cache to avoid excess decoding
    public static Dictionary<string, Texture2D> thumbnailCache = new Dictionary<string, Texture2D>();

	// fb new
	public static bool newsletterActive;
	public static string newsletterBonus;
	public static string fbConnectBonus;

	// general settings
	public static int currentLevelID;
	/// <summary>
	/// A negative value makes the progress bar show as full.
	/// </summary>
	public static int nextLevelID;
	
	public static int totalSpins;
	public static int totalGameSpins;
	public static int totalGamesPlayed;
	
	public static int freeGames;
	
	// handle exit from game to lobby
	public static string LobbyScene = "Lobby";
	
	/// <summary>
	/// Copies the value of LobbyScene during static initialization; a later change to LobbyScene
	/// does not update it.
	/// </summary>
	public static string TargetScene = LobbyScene;
	
	public static int TargetGameID = 0;
	public static string TargetGameShortName = null;
	
	public static string spinID;
}
