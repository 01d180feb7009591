/*
 * Drives SafariSunset and KingCat through their UI and checks the client against the test server.
 * BetTests covers bet steps, the max bet and bet locking. SpinTests covers landed stops, a paying
 * line, autoplay, a balance too low to spin, and free games. Each test opens a game, clicks paths
 * under UI Root, and runs frames until a condition holds or the frame limit passes. It then
 * compares the reels, labels and shared data with the server's player and session records. Balance
 * checks run until the client's balance equals the server's instead of comparing once.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class BetTests : ClientTest
{
	/// <summary>
	/// Evaluated on every access, so it finds the bet lines of whichever scene is loaded at that
	/// moment.
	/// </summary>
	static PlayerBetLines Lines { get { return PMComponent.GetInstance<PlayerBetLines>(false); } }

	[Fact]
	public void BetClicksMoveWithinTheStepsAndTheMaxBet()
	{
		Open("SafariSunset");
		Assert.Equal("BET 20", Text("UI Root/PlayerBetLines/TotalBet/Value"));

		Example.Program.Click("UI Root/PlayerBetLines/IncBet");
		// One click moves from step 1 to step 2; with 20 lines the total goes from 20 to 2 x 20 =
		// 40.
		Assert.Equal("2", Text("UI Root/PlayerBetLines/Bet Value"));
		Assert.Equal("BET 40", Text("UI Root/PlayerBetLines/TotalBet/Value"));

		// Level 1 allows a total bet of 100: the max bet stops at the step 5 x 20 lines.
		Example.Program.Click("UI Root/PlayerBetLines/MaxBet");
		Assert.Equal(100f, Lines.TotalBet);
		// At the max step a further increase leaves the total at 100.
		Example.Program.Click("UI Root/PlayerBetLines/IncBet");
		Assert.Equal("BET 100", Text("UI Root/PlayerBetLines/TotalBet/Value"));

		// From step 5 one decrease gives 40, so the step just below 5 is 2.
		Example.Program.Click("UI Root/PlayerBetLines/DecBet");
		Assert.Equal(40f, Lines.TotalBet);
	}

	[Fact]
	public void BetChangeStopsAutoplayAndSpinsLockTheBet()
	{
		Open("SafariSunset");
		Example.Program.Click("UI Root/Autoplay");
		Assert.True(PMSharedData.autoPlay);
		// Waits until the autoplay spin is under way, so the next click lands while the bet is
		// locked.
		Assert.True(EngineLoop.RunUntil(() => MainReelset.Spinning(), 100));

		Example.Program.Click("UI Root/PlayerBetLines/IncBet");
		// Still 20: the click made during the spin changed nothing.
		Assert.Equal(20f, Lines.TotalBet);

		Assert.True(EngineLoop.RunUntil(SpinDone, 5000));
		Example.Program.Click("UI Root/PlayerBetLines/IncBet");
		// Once the spin is done, the same click raises the total to 40, and autoplay is off by
		// then.
		Assert.Equal(40f, Lines.TotalBet);
		Assert.False(PMSharedData.autoPlay);
	}

	[Fact]
	public void SavedStepBeyondTheServersStepsStartsAtTheirLast()
	{
		// The scene's bet lines keep step 5 of its own list; the server sends two steps.
		server.Game("dragon_lines").bets = "1,2";
		UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) =>
		{
			if (scene.name == "SafariSunset")
				typeof(PlayerBetLines).GetField("activeBet", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(Lines, 5);
		};
		Open("SafariSunset");

		Assert.Equal("BET 40", Text("UI Root/PlayerBetLines/TotalBet/Value"));
	}
}

public class SpinTests : ClientTest
{
	[Theory]
	[InlineData("SafariSunset", "dragon_lines")]
	[InlineData("KingCat", "king_cat")]
	public void SpinLandsOnTheServersStops(string gameName, string slug)
	{
		Open(gameName);
		Spin();

		var session = server.Players[0].Sessions[slug];
		Assert.Equal(session.window, Shown(MainReelset));
		Assert.Equal(session.stops, MainReelset.currentSpinStops);
		Assert.True(EngineLoop.RunUntil(() => PMSharedData.playerBalance.Value == server.Players[0].balance, 100));
	}

	[Fact]
	public void WinningLineShowsAndPaysIntoTheWin()
	{
		Open("SafariSunset");
		// For the next spin, row 1 of the five reels shows A A A and then two other symbols.
		server.SetNextStops("dragon_lines", server.StopsShowing("dragon_lines", 1, false, "A", "A", "A", "NI", "TE"));
		double before = server.Players[0].balance;

		Spin();

		// Three aces on the middle line: 30 a line bet of 1.
		Assert.Equal(30f, PMSharedData.playerWin.Value);
		// Balance after = before - total bet 20 + win 30, compared to two decimal places.
		Assert.Equal(before - 20 + 30, server.Players[0].balance, 2);
		Assert.True(EngineLoop.RunUntil(() => PMSharedData.playerBalance.Value == server.Players[0].balance, 100));
		// Payline 0 is the one that paid: it is active and carries the whole 30.
		var line = MainReelset.paylines.CurrentConfig.GetPaylineData(0);
		Assert.True(line.Active);
		Assert.Equal(30f, line.PayAmount);
	}

	[Fact]
	public void AutoplayKeepsSpinningUntilClicked()
	{
		Open("SafariSunset");
		var button = GameObject.Find("UI Root/SpinButton");

		var image = button.GetComponent<UIImageButton>();

		// The hold ends while the first spin's request locks the button: its release click is not the stop.
		button.SendMessage("OnPress", true);
		Assert.True(EngineLoop.RunUntil(() => PMSharedData.autoPlay && image.IsInactive, 100));
		button.SendMessage("OnPress", false);
		Example.Program.Tap(button);

		Assert.True(PMSharedData.autoPlay);
		// At least three spin requests, and the button active again so that the next click can
		// reach it.
		Assert.True(EngineLoop.RunUntil(() => SpinRequests >= 3 && !image.IsInactive, 20000));

		Example.Program.Click("UI Root/SpinButton");
		// The stop is checked within 5 frames. The spin already under way then finishes, and 300
		// more frames bring no new request.
		Assert.True(EngineLoop.RunUntil(() => !PMSharedData.autoPlay, 5));
		Assert.True(EngineLoop.RunUntil(SpinDone, 5000));
		int spins = SpinRequests;
		EngineLoop.RunFrames(300);
		Assert.Equal(spins, SpinRequests);
	}

	[Fact]
	public void BalanceShortOfTheBetOpensTheShopInsteadOfSpinning()
	{
		// 10 is less than the opening total bet of 20.
		server.StartBalance = 10;
		Open("SafariSunset");

		Example.Program.Click("UI Root/SpinButton");

		Assert.True(EngineLoop.RunUntil(() => PMComponent.InstanceExists<PMShopScreen>(), 500));
		Assert.Equal(0, SpinRequests);
		Assert.False(MainReelset.Spinning());
	}

	[Fact]
	public void FreeGamesFromTheReplyCountDownOnTheFeatureReelsLockTheBetAndReturn()
	{
		var game = server.Game("dragon_lines");
		WinFeature("SafariSunset", "dragon_lines");
		Assert.Equal(10, PMSharedData.freeGames);
		var label = GameObject.Find("UI Root/FreeGames/Label").GetComponent<UILabel>();
		EngineLoop.Frame();
		Assert.Equal("10 Free Games Remaining", label.text);

		// While free games are running, the bet stays at 20.
		Example.Program.Click("UI Root/PlayerBetLines/IncBet");
		Assert.Equal(20f, PMComponent.GetInstance<PlayerBetLines>(false).TotalBet);

		TapFeatureDialog();
		// Two free spins take the count from 10 to 8.
		Assert.True(EngineLoop.RunUntil(() => PMSharedData.freeGames == 8, 20000));
		Assert.True(EngineLoop.RunUntil(SpinDone, 5000));
		Assert.Equal("8 Free Games Remaining", label.text);
		Assert.Equal(game.featureReels, MainReelset.currentReelIDs);
		Assert.Equal(server.Players[0].Sessions["dragon_lines"].window, Shown(MainReelset));

		Assert.True(EngineLoop.RunUntil(() => PMSharedData.freeGames == 0 && !Gameplay.FeatureRunning() && !PMComponent.InstanceExists<PMTransition>() && Gameplay.WinCounterCompleted(), 60000));
		// The winning spin plus ten free spins give at least 11 requests.
		Assert.True(SpinRequests >= 11);
		// Back in normal play: a spin on the normal reels.
		Spin();
		Assert.Equal(game.gameReels, MainReelset.currentReelIDs);
		Assert.True(EngineLoop.RunUntil(() => PMSharedData.playerBalance.Value == server.Players[0].balance, 100));
	}
}
