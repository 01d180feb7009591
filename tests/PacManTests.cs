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
}
