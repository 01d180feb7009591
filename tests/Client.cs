using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PMGameInfo;
using Xunit;
using UnityEngine;

/// <summary>
/// A test against the game server stand-in: a fresh server, the client's state of an earlier test
/// forgotten, and the example's scenes, start and clicks.
/// </summary>
public abstract class ClientTest : EngineTest
{
	protected readonly GameServer.Server server = new GameServer.Server(seed: 7);

	protected ClientTest()
	{
		ForgetClient();
	}

	public override void Dispose()
	{
		if (sessionStarter != null)
			GameInfo.Data["safari_sunset"].GameSessionSS = sessionStarter;
		base.Dispose();
		server.Dispose();
	}

	CustomGameSessionSS sessionStarter;

	/// <summary>Plays SafariSunset as a classic game (without its SS session starter) until the test ends.</summary>
	protected void PlayClassic()
	{
		sessionStarter = GameInfo.Data["safari_sunset"].GameSessionSS;
		GameInfo.Data["safari_sunset"].GameSessionSS = null;
	}

	/// <summary>Logs in from the lobby; true once the player is in.</summary>
	protected bool Start()
	{
		return Example.Program.Start(server.Url);
	}

	protected static void Set(Type type, string name, object value)
	{
		const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
		var field = type.GetField(name, flags);
		if (field != null)
			field.SetValue(null, value);
		else
			type.GetProperty(name, flags).SetValue(null, value);
	}

	/// <summary>The label's text at the path; null when no active object is there.</summary>
	protected static string Text(string path)
	{
		var go = GameObject.Find(path);
		return go == null ? null : go.GetComponent<UILabel>().text;
	}

	/// <summary>Opens the game and spins three scatters on the middle row, which win its free games.</summary>
	protected void WinFeature(string game, string slug)
	{
		server.SetNextStops(slug, server.StopsShowing(slug, 1, false, "SC", "SC", "SC", "NI", "TE"));
		Open(game);
		Spin();
	}

	/// <summary>Logs in and opens the game from its lobby tile.</summary>
	protected void Open(string game)
	{
		Assert.True(Start());
		Assert.True(Example.Program.OpenGame(game));
	}

	protected static IDefaultGameplay Gameplay
	{
		get { return (IDefaultGameplay)PMComponent.GetInstance("DefaultGameplay"); }
	}

	protected static Reelset MainReelset
	{
		get { return PMSharedData.GetAllReelsets().First(); }
	}

	/// <summary>True once the last spin has landed, been registered and processed.</summary>
	protected static bool SpinDone()
	{
		return Gameplay.HasProcessedSpin() && !MainReelset.Spinning() && !PMSharedData.reelsPending.Value;
	}

	/// <summary>Taps the spin button and runs frames until the spin is over.</summary>
	protected void Spin()
	{
		Example.Program.Click("UI Root/SpinButton");
		Assert.True(EngineLoop.RunUntil(() => !Gameplay.HasProcessedSpin(), 200));
		Assert.True(EngineLoop.RunUntil(SpinDone, 5000));
	}

	/// <summary>The symbols the reelset shows, reel by reel.</summary>
	protected static string[][] Shown(Reelset reelset)
	{
		return Enumerable.Range(0, reelset.ReelsCount).Select(reel => Enumerable.Range(0, reelset.GetVisibleSymbols(reel))
			.Select(row => reelset.symbols.GetSymbolData(reelset.GetSymbolID(reel, row)).name).ToArray()).ToArray();
	}

	/// <summary>Waits for the feature's intro dialog to be shown (no transition over it) with its
	/// prompt revealed, and taps it, as the player does to start the feature.</summary>
	protected static void TapFeatureDialog()
	{
		Assert.True(EngineLoop.RunUntil(() => PMComponent.InstanceExists<PMFeatureDialog>() && !PMComponent.InstanceExists<PMTransition>()
			&& PMComponent.GetInstance<PMFeatureDialog>(false).transform.Find("Intro").gameObject.activeSelf, 3000));
		Example.Program.Tap(PMComponent.GetInstance<PMFeatureDialog>(false).gameObject);
	}

	protected int SpinRequests
	{
		get { lock (server.Requests) return server.Requests.Count(r => r.EndsWith("spin.php")); }
	}

	/// <summary>The client's static state that outlives a scene, back to a fresh start.</summary>
	static void ForgetClient()
	{
		foreach (var name in new[] { "deviceAuthed", "playerAuthed", "sessionExists", "pendingRequest", "pendingSimplePost", "deviceLoginPending" })
			Set(typeof(PMNetworkCore), name, false);
		Set(typeof(PMNetworkCore), "sessionSalt", null);
		Set(typeof(PMNetworkCore), "instanceID", string.Empty);
		Set(typeof(PMNetworkGame), "sessionID", null);
		Set(typeof(PMNetworkGame), "unfinishedFeature", null);
		Set(typeof(PMNetworkGame), "unfinishedSugarFrenzy", null);
		Set(typeof(PMCore), "loadingScene", false);
		Set(typeof(PMFBConnect), "alreadyShowed", false);
		Set(typeof(PMNetworkPlayer), "retrievedSpecialOffers", false);
		Set(typeof(PlatinumRoomReminder), "canShow", true);
		Set(typeof(PMLowFundsDialog), "showedLowFunds", false);
		Set(typeof(PMNetworkIAP), "readyToPurchase", false);
		Set(typeof(PMNetworkIAP), "billerInitialising", false);
		PMSharedData.playerBalance.Value = 0;
		PMSharedData.playerWin.Value = 0;
		PMSharedData.currentLevel.Value = string.Empty;
		PMSharedData.freeGames = 0;
		PMSharedData.lastTotalBet.Value = 0;
		PMSharedData.lastActivePaylines = 0;
		PMSharedData.winMultiplier = 1;
		PMSharedData.autoPlay = false;
		PMSharedData.gameTypeSS = false;
		PMSharedData.GetAllReelsets = null;
		PMSharedData.GetAllActiveReelsets = null;
		PMSharedData.TargetScene = PMSharedData.LobbyScene;
		PMNetwork.server_paylines = null;
		PlayerBetLines.server_bets = null;
		PayoutManager.server_payouts = null;
		PMPlayerMessage.messageQueue.Clear();
		PMGameEvents.eventQueue.Clear();
		Set(typeof(PMAward), "queue", new Queue<string>());
		Set(typeof(PMAward), "showing", false);
		((System.Collections.IDictionary)typeof(PMBundleLoader).GetField("entries", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
	}
}
