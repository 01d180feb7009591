/*
 * Covers start-up and navigation: login against the test server, a request that fails, opening
 * games from lobby tiles, going back to the lobby, the exit dialog, a refused login, and locked
 * tiles. Tests either call Start to log in or Open with a game name. They then drive clicks, held
 * keys and scene loads, and check the client's shared data and active scene against the server's
 * players and its request log.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests : ClientTest
{
	[Fact]
	public void LoginTakesBalanceAndLevelFromTheServer()
	{
		server.StartBalance = 12345;
		// The device writes decimals with a comma; the server's numbers are dotted all the same.
		var culture = CultureInfo.CurrentCulture;
		// This culture uses a comma as its decimal separator. The finally block restores the old
		// culture, so later tests run as before.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			Assert.True(Start());
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}

		// Exactly one player exists on the server after login, and the client holds that player's
		// id and level name.
		var player = Assert.Single(server.Players);
		Assert.Equal(12345.0, PMSharedData.playerBalance.Value, 2);
		Assert.Equal(GameServer.Levels.Name(player.level), PMSharedData.currentLevel.Value);
		Assert.Equal(player.id, PMSharedData.currentPlayerID.Value);
		Assert.Equal(PMSharedData.LobbyScene, PMCore.ActiveSceneName);
	}

	[Fact]
	public void RequestAnsweredWithAnErrorStatusFailsWithoutBeingSentAgain()
	{
		Assert.True(Start());
		// Once the lobby's own requests are over, a request for a path the server does not serve.
		EngineLoop.RunFrames(300);
		string failure = null;
		// The last argument is the failure callback; once it sets the reason, the wait ends.
		PMNetwork.Instance.StartCoroutine(PMNetwork.Instance.TalkToServer<PMNetworkCore.httpGenericData>("a/unknown.php", null, null, null, null, reason => failure = reason));

		Assert.True(EngineLoop.RunUntil(() => failure != null, 2000));
		lock (server.Requests)
			Assert.Single(server.Requests, "a/unknown.php");
	}

	[Fact]
	public void TileOpensTheGameWithTheSessionReelsAndPaytable()
	{
		var scenes = new System.Collections.Generic.List<string>();
		// Records each scene name as it loads, so the order lobby, loader, game can be checked.
		UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) => scenes.Add(scene.name);

		Assert.True(Start());
		Assert.True(Example.Program.OpenGame("KingCat"));

		var game = server.Game("king_cat");
		var session = server.Players[0].Sessions["king_cat"];
		var reelset = MainReelset;

		Assert.Equal(new[] { "Lobby", "KingCatLoader", "KingCat" }, scenes);
		Assert.Contains("games/king_cat/game_session.php", server.Requests);
		Assert.Equal(game.gameReels, reelset.currentReelIDs);
		Assert.Equal(session.stops, reelset.currentSpinStops);

		var payouts = reelset.GetComponent<PayoutManager>();
		Assert.Equal("Online", payouts.GetConfigName(payouts.activePayout));
		int ace = reelset.symbols.GetSymbolID("A");
		// Entry n - 1 of the comma list is the pay for n aces: the first entry for one ace, the
		// fifth for five.
		var pays = game.paytable["A"].Split(',').Select(float.Parse).ToArray();
		for (int count = 1; count <= 5; count++)
			Assert.Equal(pays[count - 1], payouts.GetPayout(payouts.activePayout, ace, count));
	}

	[Fact]
	public void LobbyButtonGoesBackToTheLobbyWhoseTilesOpenAnotherGame()
	{
		Open("KingCat");
		Spin();

		Example.Program.Click("UI Root/Lobby");
		Assert.True(EngineLoop.RunUntil(() => PMCore.ActiveSceneName == PMSharedData.LobbyScene && GameObject.Find("UI Root/Games") != null, 5000));
		Assert.True(EngineLoop.RunUntil(() => PMSharedData.playerBalance.Value == server.Players[0].balance, 100));
		Assert.True(Example.Program.OpenGame("SafariSunset"));
	}

	[Fact]
	public void HeldEscapeOpensTheExitDialogWhoseButtonsCancelOrQuit()
	{
		Open("KingCat");
		// Escape is held for 5 frames and then released; exactly one exit dialog must exist
		// afterwards.
		Input.keysHeld.Add(KeyCode.Escape);
		EngineLoop.RunFrames(5);
		Input.keysHeld.Remove(KeyCode.Escape);
		Assert.Single(Object.FindObjectsOfType<PMExitDialog>());

		Example.Program.Click("UI Root/ExitDialog(Clone)/Cancel");
		EngineLoop.RunFrames(2);
		Assert.False(PMComponent.InstanceExists<PMExitDialog>());

		Input.keysHeld.Add(KeyCode.Escape);
		EngineLoop.RunFrames(2);
		Input.keysHeld.Remove(KeyCode.Escape);
		Example.Program.Click("UI Root/ExitDialog(Clone)/Quit");
		// The flag is cleared after the check so it does not carry into later tests.
		Assert.True(Application.quitRequested);
		Application.quitRequested = false;
	}

	[Fact]
	public void RefusedLoginOpensTheAccountError()
	{
		server.RefuseLogins = true;

		Assert.False(Start());

		Assert.True(PMComponent.InstanceExists<PMAccountError>());
		Assert.False(PMNetworkCore.playerAuthed);
	}
}

public class LobbyTileTests : ClientTest
{
	[Fact]
	public void LockedTileShowsItsLevelAndDoesNotOpen()
	{
		// With this minimum level the SafariSunset tile stays locked for the new player.
		server.Game("dragon_lines").minLevel = 12;
		Assert.True(Start());
		EngineLoop.RunFrames(12);

		var status = GameObject.Find("UI Root/Games/SafariSunset/Status");
		Assert.Equal("2", status.transform.Find("LevelLabel").GetComponent<UILabel>().text);
		Assert.Equal("SILVER", status.transform.Find("LevelNameLabel").GetComponent<UILabel>().text);
		Assert.False(status.transform.Find("ProgressBar").gameObject.activeSelf);

		Example.Program.Click("UI Root/Games/SafariSunset");
		// 20 frames after the click the lobby is still the active scene, so the locked tile did
		// not open.
		EngineLoop.RunFrames(20);
		Assert.Equal(PMSharedData.LobbyScene, PMCore.ActiveSceneName);

		Example.Program.Click("UI Root/Games/KingCat");
		Assert.True(EngineLoop.RunUntil(() => PMCore.ActiveSceneName == "KingCat", 5000));
		PMCore.LoadLobby();
		Assert.True(EngineLoop.RunUntil(() => PMCore.ActiveSceneName == PMSharedData.LobbyScene && GameObject.Find("UI Root/Games") != null, 5000));

		// A tile that names its game by id opens that game.
		GameObject.Find("UI Root/Games/WildFireRiches").GetComponent<StartGame>().GameID = PMGameInfo.GameInfo.Data["wild_fire_riches"].GameIndex;
		Assert.True(Example.Program.OpenGame("WildFireRiches"));
	}
}
