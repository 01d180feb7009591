using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>PacMan: the Pacmans' walks down the reels, and the maze bonus.</summary>
public class PacManTests : ClientTest
{
	static TALLALOR.PacMan.EventHandler Handler { get { return MainReelset.GetComponent<TALLALOR.PacMan.EventHandler>(); } }

	[Fact]
	public void PacmansWalkDownTheirReelsTurningThemWild()
	{
		Open("PacMan");
		var game = server.Game("pacman");
		server.SetNextStops("pacman", server.StopsShowing("pacman", game.gameReels, 1, "BL", "A", "BL", "NI", "TE"));
		server.SetNextPacmans(true, true, false, false, false);

		Example.Program.Click("UI Root/SpinButton");

		// The run of two Pacmans leaves a wild zone two reels wide while the wins wait.
		var zone = Handler.wildZoneReelset;
		Assert.True(EngineLoop.RunUntil(() => zone.GetSymbolID(0, 0) == zone.symbols.GetSymbolID("2x3"), 5000));
		Assert.True(EngineLoop.RunUntil(SpinDone, 5000));

		var shown = Shown(MainReelset);
		Assert.Equal(server.Players[0].Sessions["pacman"].window, shown);
		Assert.Equal("PW", shown[0][1]);
		Assert.All(shown[0].Concat(shown[1]), symbol => Assert.Contains(symbol, new[] { "WI", "PW" }));
		Assert.Equal("BL", shown[2][1]);
		// The Pacmans are back on top of their reels (5); a ghost (1 to 4) tops reel 2.
		var top = Handler.topReelset;
		Assert.Equal(new[] { 5, 5 }, new[] { top.GetSymbolID(0, 0), top.GetSymbolID(1, 0) });
		Assert.InRange(top.GetSymbolID(2, 0), 1, 4);
		Assert.True(EngineLoop.RunUntil(() => PMSharedData.playerBalance.Value == server.Players[0].balance, 100));
	}

	[Fact]
	public void MazeBonusPaysTheServersPrizeAndAnnouncedJackpotThenStartsTheFreeSpins()
	{
		server.SetNextBonus(10, 5, "MAJOR");
		server.Jackpots["pacman"] = 75000;
		WinFeature("PacMan", "pacman");
		Assert.Equal(8, PMSharedData.freeGames);
		float triggerWin = PMSharedData.playerWin.Value;
		double balance = server.Players[0].balance;

		TapFeatureDialog();
		Assert.True(EngineLoop.RunUntil(() => PMComponent.InstanceExists<TALLALOR.PacMan.PacmanFeature>(), 3000));
		var maze = PMComponent.GetInstance<TALLALOR.PacMan.PacmanFeature>(false).transform;
		Assert.True(EngineLoop.RunUntil(() => maze.Find("UI/Colliders").gameObject.activeSelf, 1000));
		Example.Program.Tap(maze.Find("UI/Colliders/Select2").gameObject);

		// The picked runner eats its lane's 15 dots, the blue ghost of the announced jackpot and the
		// fruit of the 5 extra spins, then a ghost catches it: the results show the prize of 10 total
		// bets and the jackpot, both paid as shown.
		Assert.True(EngineLoop.RunUntil(() => maze.Find("UI/Result").gameObject.activeSelf, 3000));
		Assert.Equal("15", maze.Find("UI/Dots2").GetComponent<UILabel>().text);
		Assert.False(maze.Find("Game/Ghosts/Ghost0").gameObject.activeSelf);
		Assert.Equal("5", maze.Find("UI/FreeGames").GetComponent<UILabel>().text);
		Assert.Equal("200", maze.Find("UI/Result/labelPrizeWin").GetComponent<UILabel>().text);
		Assert.Equal("75,000", maze.Find("UI/Result/labelJackpotWin").GetComponent<UILabel>().text);
		Assert.True(EngineLoop.RunUntil(() => server.Requests.FindAll(r => r == "games/pacman/collect.php").Count == 2, 100));
		Assert.Equal(balance + 75000 + 10 * 20, server.Players[0].balance);

		// The prize is paid once into the win, and the free spins, with the fruit's, begin.
		Assert.True(EngineLoop.RunUntil(() => !maze && server.Requests.Contains("games/pacman/feature_spin.php") && SpinDone(), 3000));
		Assert.Equal(2, server.Requests.FindAll(r => r == "games/pacman/collect.php").Count);
		Assert.Equal(8 + 5 - 1, PMSharedData.freeGames);
		Assert.Equal(triggerWin + 10 * 20, PMSharedData.playerWin.Value - MainReelset.currentWin);
		Assert.True(EngineLoop.RunUntil(() => PMSharedData.playerBalance.Value == server.Players[0].balance, 100));
	}
}
