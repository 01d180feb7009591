/*
 * Drives the KingCat game through spins whose replies carry player services. It checks the pop-up
 * each service opens, how that pop-up holds back spinning or other dialogs, and what the balance,
 * labels and static queues show once it is dismissed. Static state in the award, message, event
 * and shared-data classes outlives a single test, so the constructor resets it before each test
 * and Dispose clears the awards again afterwards. TrySpin and Shows wait on the engine loop, and a
 * false from TrySpin means a dialog kept the spin request from going out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The player services: awards, level progress, jackpots, messages and events, bonuses, low coins
/// and the platinum room reminder, announced by the server stand-in's replies.
/// </summary>
public class ServicesTests : ClientTest
{
	public ServicesTests()
	{
		ForgetAwards();
		PMPlayerMessage.messagesViewed.Clear();
		PMPlayerMessage.systemMessagesViewed = -1;
		PMGameEvents.eventsViewed.Clear();
		// The empty player id and the missing daily bonus data keep an earlier test's player from
		// carrying over.
		PMSharedData.currentPlayerID.Value = string.Empty;
		PMSharedData.dailyBonusData.Value = null;
		// A returning player: level comments show from the start (a first session shows none).
		Set(typeof(PMPlayerProgress), "updateMessage", 1);
	}

	public override void Dispose()
	{
		// The base teardown runs first, and the awards are cleared after it so that nothing it
		// leaves showing reaches the next test.
		base.Dispose();
		ForgetAwards();
	}

	/// <summary>No awards listed, queued or showing: a pop-up left up would block the next test's spins.</summary>
	static void ForgetAwards()
	{
		Set(typeof(PMAward), "awards", null);
		Set(typeof(PMAward), "awardsWon", 0);
		Set(typeof(PMAward), "queue", new Queue<string>());
		Set(typeof(PMAward), "showing", false);
	}

	GameServer.Player Player { get { return server.Players[0]; } }

	/// <summary>KingCat's stops that show no win, scatter, wild or trigger.</summary>
	static readonly int[] NoWin = { 30, 5, 22, 4, 26 };

	static bool Shows<T>() where T : PMComponent
	{
		// Waits up to the RunUntil limit of 300 for an instance of T to register, and returns
		// false if none does.
		return EngineLoop.RunUntil(() => PMComponent.InstanceExists<T>(), 300);
	}

	/// <summary>Taps the spin button; true when a spin request went out.</summary>
	bool TrySpin()
	{
		// A spin is judged by the request count, so a tap that a dialog swallows returns false.
		int before = SpinRequests;
		Example.Program.Click("UI Root/SpinButton");
		return EngineLoop.RunUntil(() => SpinRequests > before, 60);
	}

	[Fact]
	public void AwardEventPopsUpBlocksTheSpinAndIsClaimedOnDismiss()
	{
		Open("KingCat");
		// The awards label reads won over total, with none of the 8 won before the grant.
		Assert.True(EngineLoop.RunUntil(() => Text("UI Root/Awards/Value") == "0/8", 100));

		server.GrantAward(Player, "king_cat", "five-A");
		Spin();
		Assert.True(Shows<PMAward>());
		Assert.Equal("Five A", Text("UI Root/Award(Clone)/Title"));
		Assert.Equal("1/8", Text("UI Root/Awards/Value"));
		Assert.True(EngineLoop.RunUntil(SpinDone, 100));
		// Until the award is claimed, its pop-up blocks the spin button.
		Assert.False(TrySpin());

		// A reload before the claim lists it unclaimed; the claim counts it again.
		PMNetwork.Instance.StartCoroutine(PMNetwork.Instance.GetAwardsListSS());
		Assert.True(EngineLoop.RunUntil(() => Text("UI Root/Awards/Value") == "0/8", 100));
		double before = Player.balance;
		Example.Program.Click("UI Root/Award(Clone)");
		// The claim pays 3000, and the wait also covers the client's shared balance catching up
		// with the server's.
		Assert.True(EngineLoop.RunUntil(() => Player.balance == before + 3000 && PMSharedData.playerBalance.Value == Player.balance, 2000));
		Assert.True(TrySpin());
		Assert.True(EngineLoop.RunUntil(SpinDone, 5000));
		Assert.False(PMComponent.InstanceExists<PMAward>());

		Example.Program.Click("UI Root/Awards");
		var rows = PMComponent.GetInstance<PMStandaloneAwards>(false).GetComponentsInChildren<PMAwardsItem>();
		// All 8 awards are listed, and only the claimed one is marked won.
		Assert.Equal(8, rows.Length);
		Assert.Single(rows, row => row.won);
	}

	[Fact]
	public void FiveOfASymbolQueuesTheStringTablesAutoAward()
	{
		Open("KingCat");
		server.SetNextStops("king_cat", server.StopsShowing("king_cat", 1, false, "H1", "H1", "H1", "H1", "H1"));

		Spin();

		Assert.True(Shows<PMAward>());
		Assert.Equal("Five H1", Text("UI Root/Award(Clone)/Title"));
	}

	[Fact]
	public void PointsMoveTheBarWhichWrapsAtALevelUpWithItsPopup()
	{
		Open("KingCat");
		var bar = GameObject.Find("UI Root/PlayerProgress/Progress Bar").GetComponent<UISlider>();
		server.AddPoints(Player, 480);
		Spin();
		// 480 points put the bar at 0.5.
		Assert.True(EngineLoop.RunUntil(() => Math.Abs(bar.sliderValue - 0.5f) < 0.001f, 500));
		Assert.NotEqual("", Text("UI Root/PlayerProgress/Progress Text"));

		// 1020 points: 20 of the 2000 of Bronze 2; the bar runs on past full to 0.01.
		server.AddPoints(Player, 500);
		float highest = 0;
		Example.Program.Click("UI Root/SpinButton");
		// highest keeps the peak, so the wait only ends after the bar has passed 0.99 and then
		// wrapped to 0.01.
		Assert.True(EngineLoop.RunUntil(() => { highest = Math.Max(highest, bar.sliderValue); return highest > 0.99f && Math.Abs(bar.sliderValue - 0.01f) < 0.001f; }, 5000));
		Assert.Equal("Bronze 2", PMSharedData.currentLevel.Value);

		Assert.True(Shows<PMLevelProgressTALLALOR>());
		Assert.Equal("You reached Bronze 2!", Text("UI Root/LevelProgress(Clone)/Message"));
		Assert.Equal("Maximum bet increased!", Text("UI Root/LevelProgress(Clone)/MaxBet"));
		// The level-up pop-up blocks spinning in the same way as the award pop-up.
		Assert.False(TrySpin());
	}

	[Fact]
	public void JackpotEventOpensItsPopupUntilTheNextSpin()
	{
		Open("KingCat");
		server.Jackpots["king_cat"] = 75000;
		server.WinJackpot(Player, "king_cat");

		Spin();

		Assert.True(Shows<PMJackpotWon>());
		// The server's 75000 is shown with a thousands separator.
		Assert.Equal("You won the jackpot: 75,000 coins!", Text("UI Root/JackpotWon(Clone)/Message"));
		// After the win, the client's king_cat jackpot balance reads 50000 rather than the 75000
		// paid out.
		Assert.Equal(50000.0, Convert.ToDouble(JackpotCredits.jackpots["king_cat"]["balance"]));
		Assert.True(EngineLoop.RunUntil(() => PMSharedData.playerBalance.Value == Player.balance, 100));
		Assert.True(EngineLoop.RunUntil(() => Text("UI Root/Maxicash/MaxiLabel4") == "100000", 2000));

		Spin();
		Assert.False(PMComponent.InstanceExists<PMJackpotWon>());

		Example.Program.Click("UI Root/MysteryJackpotInfo");
		// Tapping the info plays its PopOut tween, and within 500 the info component is gone.
		Assert.True(GameObject.Find("UI Root/MysteryJackpotInfo/PopOut").GetComponent<iTweenEvent>().isPlaying);
		Assert.True(EngineLoop.RunUntil(() => !PMComponent.InstanceExists<PMMysteryJackpotInfo>(), 500));
	}

	[Fact]
	public void MessagesOpenTheirPopupsAndTheReadIdsAreSentBack()
	{
		Open("KingCat");
		server.SendMessage(Player, "news", "Welcome!", system: true);
		server.WinMysteryJackpot(Player, 2500);

		Spin();

		Assert.True(Shows<PMMysteryJackpotWon>());
		Assert.Equal("You won 2,500 coins!", Text("UI Root/MysteryJackpotWon(Clone)/Message"));
		Example.Program.Click("UI Root/MysteryJackpotWon(Clone)");
		// The next request says both were read: its reply no longer has them, and a late reply
		// that still does shows nothing again.
		Spin();
		// The 30 frames leave room for any reply to be handled before the queue and the pop-up are
		// checked.
		EngineLoop.RunFrames(30);
		Assert.Empty(PMPlayerMessage.messageQueue);
		Assert.False(PMComponent.InstanceExists<PMMysteryJackpotWon>());
	}

	[Fact]
	public void DailyBonusCollectRaisesTheBalanceAndNextDayCountsDouble()
	{
		Open("KingCat");
		double before = Player.balance;
		server.SetDailyBonusReady(Player);
		server.SetNextStops("king_cat", NoWin);

		Spin();
		Assert.True(Shows<PMDailyBonus>());
		// The daily bonus is modal, so the test waits for that as well as for the component.
		Assert.True(EngineLoop.RunUntil(() => PMComponent.ModalExists, 100));
		Assert.Equal("Day 1", Text("UI Root/DailyBonus(Clone)/Day"));
		Example.Program.Click("UI Root/DailyBonus(Clone)/Collect");
		Assert.True(EngineLoop.RunUntil(() => !PMComponent.InstanceExists<PMDailyBonus>(), 2000));
		// The no-win spin took 20 and day 1 paid 1000, so the balance is before − 20 + 1000.
		Assert.Equal(before - 20 + 1000, Player.balance, 2);
		Assert.True(EngineLoop.RunUntil(() => PMSharedData.playerBalance.Value == Player.balance, 100));

		// The next day in a row is the incremental bonus: 2000 coins times 2.
		server.SetDailyBonusReady(Player);
		Spin();
		Assert.True(Shows<PMDailyBonus>());
		Assert.True(EngineLoop.RunUntil(() => PMComponent.ModalExists, 100));
		// 2000 × 2 = 4000 shows on the Coins label, and collecting raises the balance by exactly
		// that.
		Assert.Equal("4000", Text("UI Root/DailyBonus(Clone)/Coins"));
		before = Player.balance;
		Example.Program.Click("UI Root/DailyBonus(Clone)/Collect");
		Assert.True(EngineLoop.RunUntil(() => !PMComponent.InstanceExists<PMDailyBonus>(), 2000));
		Assert.Equal(before + 4000, Player.balance, 2);
	}

	[Fact]
	public void PlatinumReminderPopsInEightHoursAfterTheLastViewOnceNoDialogIsUp()
	{
		// Nine hours back is past the eight-hour wait, so only the other dialogs hold the reminder
		// back.
		PMPlayerPrefs.SetString("LAST_PLATINUM_VIEW", DateTime.Now.AddHours(-9).ToString());
		Assert.True(Start());
		Assert.True(PMComponent.InstanceExists<PMFBConnect>());
		// For 300 frames with PMFBConnect up, the reminder stays away.
		EngineLoop.RunFrames(300);
		Assert.Null(GameObject.Find("UI Root/PlatinumRoomReminder/PopIn(Clone)"));

		Example.Program.Click("UI Root/FBConnect(Clone)/Close");
		// The special offer comes up next.
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("UI Root/SpecialOffer(Clone)") != null, 300));
		Assert.Null(GameObject.Find("UI Root/PlatinumRoomReminder/PopIn(Clone)"));
		Example.Program.Click("UI Root/SpecialOffer(Clone)/Close");
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("UI Root/PlatinumRoomReminder/PopIn(Clone)") != null, 300));

		// Tapping the reminder opens the platinum room and plays its PopOut.
		Example.Program.Click("UI Root/PlatinumRoomReminder");
		Assert.NotNull(GameObject.Find("UI Root/PlatinumRoom"));
		Assert.NotNull(GameObject.Find("UI Root/PlatinumRoomReminder/PopOut(Clone)"));
	}

	[Fact]
	public void FullPlayerBonusShowsTheNotificationThatClaimsIt()
	{
		Open("KingCat");
		server.FillPlayerBonus(Player);

		Spin();
		Assert.True(Shows<PMBonusNotification>());
		double before = Player.balance;
		Example.Program.Click("UI Root/BonusNotification(Clone)");

		// The full bonus pays 1000 on the tap, and the notification closes.
		Assert.True(EngineLoop.RunUntil(() => Player.balance == before + 1000 && PMSharedData.playerBalance.Value == Player.balance, 2000));
		Assert.False(PMComponent.InstanceExists<PMBonusNotification>());
	}

	[Fact]
	public void MiniGameBonusPlaysForTheMultipliedOutcome()
	{
		Open("KingCat");
		server.SetMiniBonusReady(Player);

		Spin();
		Assert.True(Shows<PMMiniGameBonus>());
		Assert.True(EngineLoop.RunUntil(() => PMComponent.ModalExists, 100));
		double before = Player.balance;
		Example.Program.Click("UI Root/MiniGameBonus(Clone)/Play");
		Assert.True(EngineLoop.RunUntil(() => Text("UI Root/MiniGameBonus(Clone)/Outcome") != "", 2000));

		// The outcome text has the form "N x2"; for example, "150 x2" pays 300.
		int outcome = int.Parse(Text("UI Root/MiniGameBonus(Clone)/Outcome").Split(' ')[0]);
		Assert.Equal("x2", Text("UI Root/MiniGameBonus(Clone)/Outcome").Split(' ')[1]);
		Assert.Equal(before + 2 * outcome, Player.balance, 2);
		Assert.True(EngineLoop.RunUntil(() => !PMComponent.InstanceExists<PMMiniGameBonus>(), 500));
	}

	[Fact]
	public void LowCoinsFlagOpensTheDialogOnce()
	{
		Open("KingCat");
		// With 110 coins and a no-win spin, the reply flags low coins; the second spin must not
		// open the dialog again.
		Player.balance = 110;
		server.SetNextStops("king_cat", NoWin);

		Spin();
		Assert.True(Shows<PMLowFundsDialog>());
		Assert.True(EngineLoop.RunUntil(() => PMComponent.ModalExists, 100));
		Example.Program.Click("UI Root/LowFundsDialog(Clone)/Close");
		EngineLoop.RunFrames(2);
		Assert.False(PMComponent.InstanceExists<PMLowFundsDialog>());

		Spin();
		EngineLoop.RunFrames(30);
		Assert.False(PMComponent.InstanceExists<PMLowFundsDialog>());
	}

	[Fact]
	public void AwardsShowOneAtATime()
	{
		Open("KingCat");
		server.GrantAward(Player, "king_cat", "five-A");
		server.SetNextStops("king_cat", server.StopsShowing("king_cat", 1, false, "H1", "H1", "H1", "H1", "H1"));

		Spin();
		Assert.True(Shows<PMAward>());
		EngineLoop.RunFrames(30);
		// Two awards are due, the granted one and the five-H1 one. One pop-up shows and
		// QueuedAwards reads 2, then 1 once the first is dismissed.
		Assert.Single(PMComponent.GetInstances<PMAward>());
		Assert.Equal(2, PMAward.QueuedAwards);
		string first = Text("UI Root/Award(Clone)/Title");

		Example.Program.Click("UI Root/Award(Clone)");
		Assert.True(EngineLoop.RunUntil(() => PMComponent.InstanceExists<PMAward>() && Text("UI Root/Award(Clone)/Title") != first, 100));
		Assert.Equal(1, PMAward.QueuedAwards);
	}

	[Fact]
	public void ProcessedEventIsNotShownAgain()
	{
		Open("KingCat");
		server.QueueEvent(Player, "king_cat", "highscore", "New best: 500");
		Spin();
		Assert.True(Shows<PMNewHighscore>());
		Example.Program.Click("UI Root/NewHighscore(Clone)");
		EngineLoop.RunFrames(2);

		// Two more spins give the event two chances to come back, and the queue stays empty.
		Spin();
		Spin();
		Assert.Empty(PMGameEvents.eventQueue);
		Assert.False(PMComponent.InstanceExists<PMNewHighscore>());
	}

	[Fact]
	public void EventsWaitWhileAModalDialogIsUp()
	{
		Open("KingCat");
		server.AddPoints(Player, 1000);
		server.QueueEvent(Player, "king_cat", "highscore", "New best: 500");

		Spin();
		Assert.True(Shows<PMLevelProgressTALLALOR>());
		// The level-up pop-up is modal; over 60 frames the highscore waits behind it and only
		// shows once it is tapped away.
		EngineLoop.RunFrames(60);
		Assert.False(PMComponent.InstanceExists<PMNewHighscore>());

		Example.Program.Click("UI Root/LevelProgress(Clone)");
		Assert.True(Shows<PMNewHighscore>());
	}
}
