using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The WW game (witchy wins): its spin, bottle bonus, hi-lo gamble, help and ambient pieces.</summary>
public class WitchyWinsTests : ClientTest
{
	const string Slug = "witchy_wins";

	GameServer.GameData Game
	{
		get { return server.Game(Slug); }
	}

	GameServer.GameSession Session
	{
		get { return server.Players[0].Sessions[Slug]; }
	}

	/// <summary>A picked bottle's value ("FreeSpinsValue" or "MultiplierValue", shown "x2").</summary>
	static int Value(WWBottleClick bottle, string label)
	{
		return int.Parse(bottle.transform.Find("WIN/" + label).GetComponent<UILabel>().text.TrimStart('x'));
	}

	[Fact]
	public void SpinPaysWithTheButtonsBlastTheWinsGlowAndACountSkip()
	{
		Open("WitchyWins");
		server.SetNextStops(Slug, server.StopsShowing(Slug, Game.gameReels, 1, "CT", "CT", "CT", "CT", "NI"));
		var spin = GameObject.Find("UI Root/SpinButton");

		Example.Program.Click("UI Root/SpinButton");
		Assert.True(spin.GetComponent<Animation>().isPlaying);
		Assert.True(EngineLoop.RunUntil(() => spin.transform.Find("Explosion(Clone)") != null, 100));
		Assert.True(EngineLoop.RunUntil(SpinDone, 5000));

		// Four cats on the middle line pay 200 line bets: a big win, which the glow shows.
		Assert.Equal(Session.lastWin, PMSharedData.playerWin.Value);
		Assert.True(PMSharedData.playerWin.Value >= 200f);
		Assert.True(PMComponent.InstanceExists<PMWinEffect>());
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("UI Root/Scene/Glow").GetComponent<UITexture>().enabled, 10));

		var count = GameObject.Find("UI Root/PlayerWin/Value").GetComponent<PMCounter>();
		Assert.True(count.CurrentValue < count.TargetValue);
		Example.Program.Click("UI Root/PlayerWin");
		Assert.Equal(PMSharedData.playerWin.Value.ToString("0"), Text("UI Root/PlayerWin/Value"));
		Assert.True(EngineLoop.RunUntil(() => PMSharedData.playerBalance.Value == server.Players[0].balance, 100));

		// Each tap spins once: the first also releases the win effect.
		int spins = SpinRequests;
		Spin();
		Spin();
		Assert.Equal(spins + 2, SpinRequests);
	}

	/// <summary>Spins three scatters: the bonus's bottles come after the scatter's animation.</summary>
	void TriggerBonus()
	{
		server.SetNextStops(Slug, server.StopsShowing(Slug, Game.gameReels, 1, "SC", "SC", "SC", "NI", "TE"));
		Spin();
		Assert.Equal(10, PMSharedData.freeGames);
		Assert.True(EngineLoop.RunUntil(() => PMComponent.InstanceExists<WWWitchesRichesFeature>(), 500));
	}

	[Fact]
	public void BottlesSetTheFreeSpinsPaidAtTheirMultiplierWhoseWildsFillTheirReelsThenNormalPlayReturns()
	{
		Open("WitchyWins");
		TriggerBonus();

		// The first free spin lands a wild on reel 2: the reply fills the reel with wilds, and the
		// cats on the middle row win three lines of 50 line bets.
		server.SetNextStops(Slug, server.StopsShowing(Slug, Game.featureReels, 1, "CT", "CT", "WI", "NI", "TE"));
		foreach (var bottle in new[] { 0, 2, 1 })
		{
			Assert.True(EngineLoop.RunUntil(() => WWBottleClick.canClick, 500));
			Assert.True(Example.Program.Click("WitchesRiches(Clone)/Bottles/Bottle" + bottle));
		}
		Assert.True(EngineLoop.RunUntil(() => WWBottleClick.canClick, 500));
		var feature = PMComponent.GetInstance<WWWitchesRichesFeature>();
		int multiplier = feature.GetComponentsInChildren<WWBottleClick>().Sum(b => Value(b, "MultiplierValue"));
		Assert.Equal(10, PMSharedData.freeGames);
		Assert.Equal(multiplier, PMSharedData.winMultiplier);
		Assert.Equal("x" + multiplier, feature.multiplierLabel.text);

		// The free spin pays its wins at the multiplier the bottles showed.
		double balance = server.Players[0].balance;
		Assert.True(EngineLoop.RunUntil(() => SpinRequests >= 2 && SpinDone(), 1000));
		Assert.Equal(150f * multiplier, Session.lastWin);
		Assert.Equal(Session.lastWin, MainReelset.currentWin);
		Assert.Equal(balance + Session.lastWin, server.Players[0].balance);
		Assert.Equal(new[] { "WI", "WI", "WI" }, Shown(MainReelset)[2]);
		Assert.Equal(Session.window, Shown(MainReelset));
		Assert.Equal(2, ((WWNetwork)PMNetwork.Instance).featureSubs.Count);

		// The last free spin turns reel 1 wild; the next normal spin keeps its own symbols.
		Assert.True(EngineLoop.RunUntil(() => PMSharedData.freeGames == 1 && SpinDone(), 20000));
		server.SetNextStops(Slug, server.StopsShowing(Slug, Game.featureReels, 1, "NI", "WI", "TE", "J", "Q"));
		Assert.True(EngineLoop.RunUntil(() => !Gameplay.FeatureRunning() && !PMComponent.InstanceExists<PMTransition>(), 5000));
		Assert.Equal(new[] { "WI", "WI", "WI" }, Session.window[1]);
		Example.Program.Click("UI Root/PlayerWin");

		// A win effect that a free spin dismissed takes none of the player's taps.
		Spin();
		Assert.Equal(Game.gameReels, MainReelset.currentReelIDs);
		Assert.Equal(Session.window, Shown(MainReelset));
		Assert.True(EngineLoop.RunUntil(() => PMSharedData.playerBalance.Value == server.Players[0].balance, 100));
	}

	[Fact]
	public void UnpickedBottlesArePickedAfterThirtySecondsAndSumToTheServersSpins()
	{
		Open("WitchyWins");
		TriggerBonus();
		int spins = Session.featureSpinsLeft;
		var feature = PMComponent.GetInstance<WWWitchesRichesFeature>();

		EngineLoop.RunFrames(29 * 50);
		Assert.Equal(0, feature.bottleLevel);
		Assert.True(EngineLoop.RunUntil(() => feature.bottleLevel == 2 && WWBottleClick.canClick, 800));

		// The running totals show the two bottles picked so far.
		var picked = feature.GetComponentsInChildren<WWBottleClick>().Where(b => !b.GetComponent<Collider>().enabled).ToList();
		Assert.Equal(2, picked.Count);
		Assert.Equal(picked.Sum(b => Value(b, "FreeSpinsValue")).ToString(), Text("WitchesRiches(Clone)/StaticWin/FreeSpinsValue"));
		Assert.Equal("x" + picked.Sum(b => Value(b, "MultiplierValue")), Text("WitchesRiches(Clone)/StaticWin/MultiplierValue"));

		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("WitchesRiches(Clone)/WinPanel") != null, 800));
		var bottles = feature.GetComponentsInChildren<WWBottleClick>();
		Assert.Equal(spins, bottles.Sum(b => Value(b, "FreeSpinsValue")));
		Assert.Equal(spins, PMSharedData.freeGames);
		Assert.Equal(bottles.Sum(b => Value(b, "MultiplierValue")), PMSharedData.winMultiplier);
		Assert.Equal(spins.ToString(), Text("WitchesRiches(Clone)/WinPanel/FreeSpinsValue"));
	}

	/// <summary>Spins three aces on the middle line (30 to gamble) and opens the gamble.</summary>
	void WinAndGamble(params string[] cards)
	{
		Open("WitchyWins");
		server.SetNextCards(cards);
		server.SetNextStops(Slug, server.StopsShowing(Slug, Game.gameReels, 1, "A", "A", "A", "NI", "TE"));
		Spin();
		Assert.Equal(30f, PMSharedData.playerWin.Value);
		Example.Program.Click("UI Root/Gamble");
		Assert.True(PMComponent.InstanceExists<WWGamble>());
	}

	static bool Dealt(string slot, string card)
	{
		return GameObject.Find("UI Root/GambleScreen(Clone)/" + slot + "/Card/Faces/" + card) != null;
	}

	/// <summary>Picks a card once the dealer's card is shown.</summary>
	static void Pick(int card)
	{
		Assert.True(EngineLoop.RunUntil(() => PMComponent.GetInstance<WWGamble>().canClickCards, 500));
		Example.Program.Click("UI Root/GambleScreen(Clone)/Hotspots/Card" + card);
	}

	/// <summary>The round is over: the gamble is closed, or offers its double again.</summary>
	static bool RoundOver()
	{
		return !PMComponent.InstanceExists<WWGamble>() || !PMComponent.GetInstance<WWGamble>().doubleButton.IsInactive;
	}

	[Fact]
	public void HiLoGambleDoublesOnAHigherCardAndKeepsTheWin()
	{
		WinAndGamble("5H", "9C", "KD");
		double balance = server.Players[0].balance;

		// The dealer's card is the one the spin's reply dealt.
		Assert.True(Dealt("DealerCards", "5H"));
		Pick(2);
		Assert.True(EngineLoop.RunUntil(() => Dealt("Hotspots/Card2", "9C"), 50));
		Assert.True(EngineLoop.RunUntil(RoundOver, 500));
		Assert.Equal(60f, PMSharedData.playerWin.Value);
		Assert.Equal(balance + 30, server.Players[0].balance, 2);
		Assert.Equal("120", Text("UI Root/GambleScreen(Clone)/Panel/DoubleValue"));

		Example.Program.Click("UI Root/GambleScreen(Clone)/Panel/KeepWin");
		Assert.True(EngineLoop.RunUntil(() => !PMComponent.InstanceExists<PMGamble>(), 500));
		Assert.Contains("games/witchy_wins/spin_gamble_finish.php", server.Requests);
		Assert.True(EngineLoop.RunUntil(() => PMSharedData.playerBalance.Value == server.Players[0].balance, 100));
		Spin();
	}

	[Fact]
	public void HiLoEqualCardRedrawsAndALowerCardLosesTheWin()
	{
		WinAndGamble("7H", "7C", "QS", "3D");
		double balance = server.Players[0].balance;

		// Sevens: a tie leaves the win as it was, and the next round deals the queen.
		Pick(0);
		Assert.True(EngineLoop.RunUntil(RoundOver, 500));
		Assert.Equal(30f, PMSharedData.playerWin.Value);
		Assert.Equal(balance, server.Players[0].balance, 2);

		Example.Program.Click("UI Root/GambleScreen(Clone)/Dealer");
		Assert.True(Dealt("DealerCards", "QS"));
		Pick(3);
		Assert.True(EngineLoop.RunUntil(() => !PMComponent.InstanceExists<PMGamble>(), 500));
		Assert.Equal(0f, PMSharedData.playerWin.Value);
		Assert.Equal(balance - 30, server.Players[0].balance, 2);

		// The lost gamble is over: the button does not open it again.
		Example.Program.Click("UI Root/Gamble");
		Assert.False(PMComponent.InstanceExists<PMGamble>());
	}

	[Fact]
	public void FiveWinsInARowAreKeptWithoutAsking()
	{
		WinAndGamble("2C", "3C", "2D", "3D", "2H", "3H", "2S", "3S", "4C", "5C", "6C");
		double balance = server.Players[0].balance;

		// Each round the dealer shows a two and the player turns a three; the fifth win keeps 30 x 32.
		for (int round = 0; round < 5; round++)
		{
			if (round > 0)
				Example.Program.Click("UI Root/GambleScreen(Clone)/Panel/Double");
			Pick(round % 4);
			Assert.True(EngineLoop.RunUntil(RoundOver, 500));
		}

		Assert.False(PMComponent.InstanceExists<PMGamble>());
		Assert.Equal(balance + 30 * 31, server.Players[0].balance, 2);
		Assert.Contains("games/witchy_wins/spin_gamble_finish.php", server.Requests);
		Assert.True(EngineLoop.RunUntil(() => PMSharedData.playerBalance.Value == server.Players[0].balance, 100));
	}

	[Fact]
	public void HelpOpensPagesGoesBackAndCloses()
	{
		Open("WitchyWins");
		var anims = PMComponent.GetInstance<WWMainAnimations>();

		Example.Program.Click("UI Root/Help");
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("UI Root/HelpScreen(Clone)/Screen_Home") != null && !PMComponent.InstanceExists<PMTransition>(), 200));
		Assert.False(anims.enabled);

		Example.Program.Click("UI Root/HelpScreen(Clone)/Screen_Home/Paytable");
		Assert.Null(GameObject.Find("UI Root/HelpScreen(Clone)/Screen_Home"));
		Assert.NotNull(GameObject.Find("UI Root/HelpScreen(Clone)/Screen_Paytable"));
		Example.Program.Click("UI Root/HelpScreen(Clone)/Screen_Paytable/Back");

		// The awards page is the game's, named by the registry.
		Example.Program.Click("UI Root/HelpScreen(Clone)/Screen_Home/Awards");
		Assert.Equal("Witchy Wins", Text("UI Root/HelpScreen(Clone)/AwardsDialog(Clone)/Title"));
		Assert.Null(GameObject.Find("UI Root/HelpScreen(Clone)/Screen_Paytable"));
		Example.Program.Click("UI Root/HelpScreen(Clone)/AwardsDialog(Clone)/Back");
		Assert.NotNull(GameObject.Find("UI Root/HelpScreen(Clone)/Screen_Home"));

		Example.Program.Click("UI Root/HelpScreen(Clone)/Close");
		Assert.True(EngineLoop.RunUntil(() => !PMComponent.InstanceExists<PMHelpScreen>() && !PMComponent.InstanceExists<PMTransition>(), 200));
		Assert.True(anims.enabled);

		// Opened and closed at once a few times, the help leaves the tree's eyes one loop: each
		// look at least two seconds after the last.
		for (int i = 0; i < 3; i++)
		{
			Example.Program.Click("UI Root/Help");
			Assert.True(EngineLoop.RunUntil(() => PMComponent.InstanceExists<PMHelpScreen>() && !PMComponent.InstanceExists<PMTransition>(), 200));
			Example.Program.Click("UI Root/HelpScreen(Clone)/Close");
			Assert.True(EngineLoop.RunUntil(() => !PMComponent.InstanceExists<PMHelpScreen>() && !PMComponent.InstanceExists<PMTransition>(), 200));
		}
		float lookedAt = -10f;
		bool looking = false;
		Assert.False(EngineLoop.RunUntil(() =>
		{
			bool began = !looking && anims.eyes.Any(e => e.isPlaying);
			looking = anims.eyes.Any(e => e.isPlaying);
			if (!began)
				return false;
			bool tooSoon = Time.time - lookedAt < 1.9f;
			lookedAt = Time.time;
			return tooSoon;
		}, 45 * 50));
		Spin();
	}

	[Fact]
	public void HelpOutsideANamedGameSwitchesPagesAndAnAwardRowWithoutItsArtShowsItsTexts()
	{
		// No game is loaded, so the help screen has no awards page.
		PMComponent.InstantiatePrefab(Resources.Load<GameObject>("prefabs/WitchyWins/HelpScreen"), GameObject.Find("RuntimeUI").transform);
		Example.Program.Click("RuntimeUI/HelpScreen(Clone)/Screen_Home/Paytable");
		Assert.Null(GameObject.Find("RuntimeUI/HelpScreen(Clone)/Screen_Home"));
		Assert.NotNull(GameObject.Find("RuntimeUI/HelpScreen(Clone)/Screen_Paytable"));

		// The award list has no art of that name: the row still shows the award.
		var row = Example.Scenes.Node("Row", null, typeof(WWAwardsItem));
		foreach (var name in new[] { "Prefab", "Label1", "Label2", "Coins", "CoinsBack", "Stars", "StarsBack" })
			Example.Scenes.Node(name, row.transform, typeof(UILabel));
		row.GetComponent<WWAwardsItem>().UpdateAwardItem("Five aces", null, new GameObject("AwardList"), "five-A", 1000, 2, "Five aces on a line", true);
		Assert.Equal("Five aces", row.transform.Find("Label1").GetComponent<UILabel>().text);
		Assert.Equal("1,000", row.transform.Find("Coins").GetComponent<UILabel>().text);
		Assert.Equal("2", row.transform.Find("Stars").GetComponent<UILabel>().text);
	}

	[Fact]
	public void SceneAnimatesTheSpiderLiftsOnATapTheCatPawsAndTheWildIsItsOwn()
	{
		Open("WitchyWins");
		var anims = PMComponent.GetInstance<WWMainAnimations>();
		Assert.True(anims.fireFly.GetComponent<Animation>().isPlaying);

		// The spider drops within 20 seconds and hangs until a tap lifts it, with a blast.
		Assert.True(EngineLoop.RunUntil(() => !anims.spiderUp, 20 * 50));
		Example.Program.Click("UI Root/Scene/Spider");
		Assert.True(anims.spiderUp);
		Assert.Equal(1f, anims.spider.transform.GetChild(0).GetComponent<Animation>()["SpiderAnim"].speed);
		Assert.NotNull(anims.spider.transform.Find("Explosion(Clone)"));
		Assert.True(EngineLoop.RunUntil(() => anims.spider.transform.Find("Explosion(Clone)") == null, 100));

		Example.Program.Click("UI Root/Scene/Cat");
		EngineLoop.Frame();
		Assert.True(anims.cat.GetBool("Cat_paw"));

		// A wild in a win plays its own animation.
		server.SetNextStops(Slug, server.StopsShowing(Slug, Game.gameReels, 1, "WI", "A", "A", "NI", "TE"));
		Spin();
		Assert.True(PMSharedData.playerWin.Value > 0f);
		Assert.True(EngineLoop.RunUntil(() => Object.FindObjectsOfType<WWWildController>().Any(w => w.transform.Find("Body").GetComponent<Animation>().isPlaying), 100));
	}
}
