using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The whopper games: cash roses and sticky wilds through the free games, the whopper
/// overlay over the reels the wilds fill, and each game's own substitution rule.</summary>
public class WhopperTests : ClientTest
{
	/// <summary>Opens the game, wins the feature with three scatters and taps its dialog; the
	/// feature's first spin lands on the given row of symbols. Returns the feature reelset once that
	/// spin has landed, its substitutions still to be placed.</summary>
	Reelset FirstFeatureSpin(string gameName, string slug, params string[] symbols)
	{
		WinFeature(gameName, slug);
		Assert.Equal(10, PMSharedData.freeGames);
		server.SetNextStops(slug, server.StopsShowing(slug, 1, true, symbols));
		TapFeatureDialog();
		var feature = PMSharedData.GetAllReelsets()[1];
		Assert.True(EngineLoop.RunUntil(() => SpinRequests >= 2 && feature.gameObject.activeInHierarchy && !feature.Spinning() && !Gameplay.HasProcessedSpin(), 5000));
		return feature;
	}

	/// <summary>The symbols the strips show at the feature reelset's stops (before any substitution).</summary>
	string[] Strip(string slug, Reelset reelset, int reel)
	{
		var stops = reelset.currentSpinStops.Split(',').Select(int.Parse).ToArray();
		return GameServer.Server.Window(server.Game(slug), reelset.currentReelIDs, stops)[reel];
	}

	[Fact]
	public void RosesAndStickyWildsStayThroughTheFreeGames()
	{
		var feature = FirstFeatureSpin("MotzaMagicSAP", "motza_magic_sap", "RO", "NI", "MW1", "TE", "Q");
		Assert.True(EngineLoop.RunUntil(SpinDone, 5000));
		var game = server.Game("motza_magic_sap");
		server.SetNextStops("motza_magic_sap", server.StopsShowing("motza_magic_sap", game.featureReels, 1, "NI", "TE", "J", "Q", "K"));
		Assert.True(EngineLoop.RunUntil(() => SpinRequests >= 3 && SpinDone(), 5000));

		// The rose and the wild reel stay where the first spin put them.
		var shown = Shown(feature);
		Assert.Equal("RO", shown[0][1]);
		Assert.Equal(new[] { "MW1", "MW1", "MW1" }, shown[2]);
		Assert.Equal(server.Players[0].Sessions["motza_magic_sap"].window, shown);

		Assert.True(EngineLoop.RunUntil(() => PMSharedData.freeGames == 0 && !Gameplay.FeatureRunning() && MainReelset.gameObject.activeInHierarchy, 60000));
		Assert.False(feature.gameObject.activeInHierarchy);
		Assert.True(EngineLoop.RunUntil(() => PMSharedData.playerBalance.Value == server.Players[0].balance, 100));
	}

	[Fact]
	public void WhopperOverlayIsNamedFromTheCoveredReels()
	{
		Open("WildFireRiches");
		var game = server.Game("wild_fire_riches");
		server.SetNextStops("wild_fire_riches", server.StopsShowing("wild_fire_riches", game.gameReels, 1, "NI", "TE", "MW1", "J", "MW1"));
		var whopper = GameObject.Find("UI Root/Reels/Whopper").GetComponent<Reelset>();
		Example.Program.Click("UI Root/SpinButton");

		// Reels 2 and 4 are filled, reel 3 is not: one overlay over reels 2 to 4 with a gap.
		Assert.True(EngineLoop.RunUntil(() => Shown(whopper)[2][0] != "EMPTY", 5000));
		Assert.Equal("4x1x0x1", Shown(whopper)[2][0]);
		Assert.True(EngineLoop.RunUntil(SpinDone, 5000));
		Assert.Equal(new[] { "MW1", "MW1", "MW1" }, Shown(MainReelset)[4]);
		Assert.Equal(server.Players[0].Sessions["wild_fire_riches"].window, Shown(MainReelset));
		Assert.All(Shown(whopper), reel => Assert.All(reel, symbol => Assert.Equal("EMPTY", symbol)));
	}

	[Fact]
	public void MayanGoldFillsANewWildReelItselfAndCoversAKeptOne()
	{
		var feature = FirstFeatureSpin("MayanGold", "mayan_gold", "NI", "TE", "J", "MW1", "Q");
		// mayan_wilds says reel 3 was not wild before: the handler fills it as the reels land.
		Assert.Equal(new[] { "MW1", "MW1", "MW1" }, Shown(feature)[3]);
		var whopper = GameObject.Find("UI Root/Reels/Feature/FeatureWhopper").GetComponent<Reelset>();
		Assert.True(EngineLoop.RunUntil(SpinDone, 5000));
		Assert.Equal("EMPTY", Shown(whopper)[3][0]);

		// The next spin keeps the reel wild, and the whopper covers it.
		Assert.True(EngineLoop.RunUntil(() => Shown(whopper)[3][0] != "EMPTY", 5000));
		Assert.Equal("4x1", Shown(whopper)[3][0]);
	}

	[Fact]
	public void MotzaMagicDropsTheWildSubstitutionsConversion()
	{
		var feature = FirstFeatureSpin("MotzaMagic", "motza_magic", "NI", "TE", "MW1", "J", "Q");
		// The reel lands as the strip shows it, with no conversion cells; the wilds come after.
		Assert.Equal(Strip("motza_magic", feature, 2), Shown(feature)[2]);
		Assert.True(EngineLoop.RunUntil(SpinDone, 5000));
		Assert.Equal(new[] { "MW1", "MW1", "MW1" }, Shown(feature)[2]);
	}

	[Fact]
	public void PurePlatinumShowsMrSubstitutionsAsWildMr()
	{
		var feature = FirstFeatureSpin("PurePlatinum", "pure_platinum", "NI", "TE", "Mr", "J", "Q");
		// The cell that landed Mr keeps it; the others convert through MW1_Mr.
		Assert.Equal(new[] { "MW1_Mr", "Mr", "MW1_Mr" }, Shown(feature)[2]);
		Assert.True(EngineLoop.RunUntil(SpinDone, 5000));
		Assert.Equal(new[] { "Mr", "Mr", "Mr" }, Shown(feature)[2]);
	}

	[Fact]
	public void WildFireRichesBigWinShowsItsBannerUntilItPlaysOut()
	{
		Open("WildFireRiches");
		server.SetNextStops("wild_fire_riches", server.StopsShowing("wild_fire_riches", 1, false, "H2", "H2", "H2", "H2", "H2"));
		Spin();

		// 400 on a bet of 20: the banner plays in, holds and plays out, then goes.
		var banner = PMComponent.GetInstance<WWBigWin>(false);
		Assert.NotNull(banner);
		Assert.True(EngineLoop.RunUntil(() => banner.anim["BigWinAnim"].speed == 0f, 100));
		Assert.True(EngineLoop.RunUntil(() => !PMComponent.InstanceExists<PMBigWin>(), 1000));
	}
}
