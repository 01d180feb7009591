using UnityEngine;
using Xunit;

/// <summary>
/// The classic session (a game without an SS session starter): the server draws the next stops
/// ahead, the client pays the lines itself and registers each spin with g/add_game_spin.php.
/// </summary>
public class ClassicTests : ClientTest
{
	public ClassicTests()
	{
		PlayClassic();
	}

	[Fact]
	public void ClientPaysTheLinesAndTheServerAgrees()
	{
		server.SetNextStops("dragon_lines", server.StopsShowing("dragon_lines", 1, false, "A", "A", "A", "NI", "TE"));
		Open("SafariSunset");
		Assert.False(PMSharedData.gameTypeSS);

		Spin();

		Assert.Equal(30f, PMSharedData.playerWin.Value);
		Assert.Contains("g/add_game_spin.php", server.Requests);
		Assert.Equal(server.StartBalance - 20 + 30, server.Players[0].balance, 2);
		Assert.True(EngineLoop.RunUntil(() => PMSharedData.playerBalance.Value == server.Players[0].balance, 100));
	}

	[Fact]
	public void LineClicksMoveTheLinesAndTheTotalBet()
	{
		Open("SafariSunset");
		Example.Program.Click("UI Root/PlayerBetLines/DecLines");
		Assert.Equal("19", Text("UI Root/PlayerBetLines/Lines Value"));
		Assert.Equal("BET 19", Text("UI Root/PlayerBetLines/TotalBet/Value"));
		Example.Program.Click("UI Root/PlayerBetLines/IncLines");
		Example.Program.Click("UI Root/PlayerBetLines/IncLines");
		Assert.Equal("BET 20", Text("UI Root/PlayerBetLines/TotalBet/Value"));
	}

	[Fact]
	public void ScattersAwardFreeGamesCountedDownAtEachFreeSpin()
	{
		WinFeature("SafariSunset", "dragon_lines");

		var handler = MainReelset.GetComponent<TALLALOR.safarisunsetSS.EventHandler>();
		Assert.Equal(handler.freeGamesBonus[0], PMSharedData.freeGames);
		double charged = server.Players[0].balance;
		float triggerWin = PMSharedData.playerWin.Value;
		TapFeatureDialog();
		Assert.True(EngineLoop.RunUntil(() => PMSharedData.freeGames == handler.freeGamesBonus[0] - 2, 20000));
		Assert.True(EngineLoop.RunUntil(SpinDone, 5000));
		// The free spins cost nothing: the server adds what the client paid itself for them.
		Assert.True(EngineLoop.RunUntil(() => server.Players[0].balance == charged + PMSharedData.playerWin.Value - triggerWin, 500));

		// The fourth free spin (stops are drawn a spin ahead) lands three scatters again: its extra
		// games are added once.
		int requests = SpinRequests;
		server.SetNextStops("dragon_lines", server.StopsShowing("dragon_lines", 1, false, "SC", "SC", "SC", "NI", "TE"));
		Assert.True(EngineLoop.RunUntil(() => SpinRequests >= requests + 2 && SpinDone(), 20000));
		Assert.Equal(handler.freeGamesBonus[0] - 4 + handler.extraGamesBonus[0], PMSharedData.freeGames);
	}
}
