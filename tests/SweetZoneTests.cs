/*
 * Plays the bonus paths of KingCat and FlyingHorse against the test server. It covers a sweet-zone
 * trigger, a feature's entry, spins and exit, a lost connection mid-feature, FlyingHorse's re-spin
 * round, and a feature resumed after leaving the game. The tests set the server's next stops so
 * that a chosen row shows chosen symbols, and start features with WinFeature and TapFeatureDialog.
 * They then compare the reelsets' stops, reel ids and shown symbols with the player's session on
 * the server. The first reelset is the main one, and the others belong to the feature.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The sweet-zone games and the bonus feature flow of BaseGameplay.</summary>
public class SweetZoneTests : ClientTest
{
	[Fact]
	public void TriggerOpensTheZoneAndTheSubstitutionsLandWhereTheReplyPutThem()
	{
		Open("KingCat");
		var game = server.Game("king_cat");
		// Row 1, the middle row, shows NI TE TR J Q, which puts the trigger on reel 2.
		server.SetNextStops("king_cat", server.StopsShowing("king_cat", game.gameReels, 1, "NI", "TE", "TR", "J", "Q"));

		Spin();

		// The middle trigger fills reel 2 with wilds; the trigger itself is gone.
		var shown = Shown(MainReelset);
		Assert.Equal(new[] { "WI", "WI", "WI" }, shown[2]);
		var network = (TALLALOR.kingcatSS.GameNetwork)PMNetwork.Instance;
		// The reply's first substitution set has three entries, as many as the wild cells on reel
		// 2.
		Assert.Equal(3, network.gameSubs[0].Count);
		Assert.True(EngineLoop.RunUntil(() => PMSharedData.playerBalance.Value == server.Players[0].balance, 100));
	}
}

public class FeatureFlowTests : ClientTest
{
	[Fact]
	public void FeatureIsEnteredThroughItsDialogSpunOnItsReelsetsAndLeft()
	{
		var game = server.Game("king_cat");
		WinFeature("KingCat", "king_cat");
		Assert.Equal(10, PMSharedData.freeGames);
		TapFeatureDialog();

		// Every reelset after the first belongs to the feature.
		var featureReelsets = PMSharedData.GetAllReelsets().Skip(1).ToList();
		// The wait needs all feature reelsets active and at least one feature spin after the
		// winning spin.
		Assert.True(EngineLoop.RunUntil(() => featureReelsets.All(r => r.gameObject.activeInHierarchy) && SpinRequests >= 2 && SpinDone(), 5000));
		Assert.False(MainReelset.gameObject.activeInHierarchy);
		var session = server.Players[0].Sessions["king_cat"];
		// In matching order, each feature reelset stops at the session's feature stops and holds
		// the game's feature reel ids.
		Assert.Equal(session.featureStops, featureReelsets.Select(r => r.currentSpinStops).ToArray());
		Assert.Equal(game.featureReelSets, featureReelsets.Select(r => r.currentReelIDs).ToArray());

		// When the free games reach 0 and the feature ends, the main reelset becomes active again
		// and the feature reelsets are hidden.
		Assert.True(EngineLoop.RunUntil(() => PMSharedData.freeGames == 0 && !Gameplay.FeatureRunning() && MainReelset.gameObject.activeInHierarchy, 60000));
		Assert.False(featureReelsets[0].gameObject.activeInHierarchy);
		Assert.True(EngineLoop.RunUntil(() => PMSharedData.playerBalance.Value == server.Players[0].balance, 100));
	}

	[Fact]
	public void FeatureSpinThatGetsNoAnswerGoesBackToTheLobbyRatherThanReplayingTheLastOne()
	{
		WinFeature("KingCat", "king_cat");
		TapFeatureDialog();
		// One feature spin completes before the server becomes unreachable.
		Assert.True(EngineLoop.RunUntil(() => SpinRequests >= 2 && SpinDone(), 5000));

		// The connection drops before the next feature spin.
		PMNetworkCore.ForceTestServer("http://127.0.0.1:1/");
		Assert.True(EngineLoop.RunUntil(() => PMCore.ActiveSceneName == PMSharedData.LobbyScene, 5000));
	}
}

public class RespinTests : ClientTest
{
	[Fact]
	public void FlyingHorseRespinsBehindAWallOfWilds()
	{
		var game = server.Game("flying_horse");
		WinFeature("FlyingHorse", "flying_horse");

		// The first feature spin lands a horse in the middle of reel 1: the re-spin round opens.
		var first = game.featureReelSets[0];
		// TR lands on the middle row of reel 1 in the first feature reel set.
		server.SetNextStops("flying_horse", server.StopsShowing("flying_horse", first, 1, "NI", "TR", "TE", "J", "Q"), 0);
		TapFeatureDialog();
		// Handling that spin opens a sub feature in the server's session.
		Assert.True(EngineLoop.RunUntil(() => server.Players[0].Sessions["flying_horse"].subFeatureID != null, 5000));

		// The re-spin lands another horse on reel 4, which the reply fills with wilds.
		server.SetNextStops("flying_horse", server.StopsShowing("flying_horse", first, 1, "NI", "TE", "TE", "J", "TR"), 0);
		// The client's network object then reports the sub feature as active, and the re-spin
		// posts to sub_feature_spin.php.
		Assert.True(EngineLoop.RunUntil(() => ((TALLALOR.flyinghorseSS.GameNetwork)PMNetwork.Instance).subFeatureActive, 5000));
		Assert.True(EngineLoop.RunUntil(() => server.Requests.Contains("games/flying_horse/sub_feature_spin.php"), 5000));
		Assert.True(EngineLoop.RunUntil(SpinDone, 5000));

		var shown = Shown(PMSharedData.GetAllReelsets()[1]);
		// Reels 0 to 2 show Wd in every row, and reel 4, where the second TR landed, is all WI.
		for (int reel = 0; reel <= 2; reel++)
			Assert.Equal(new[] { "Wd", "Wd", "Wd" }, shown[reel]);
		Assert.Equal(new[] { "WI", "WI", "WI" }, shown[4]);
		Assert.Equal(server.Players[0].Sessions["flying_horse"].window, shown);
	}
}

public class ResumeTests : ClientTest
{
	[Fact]
	public void UnfinishedFeatureResumesFromTheSession()
	{
		WinFeature("KingCat", "king_cat");
		TapFeatureDialog();
		Assert.True(EngineLoop.RunUntil(() => SpinRequests >= 3 && SpinDone(), 5000));

		// The player leaves mid-feature and comes back.
		PMCore.LoadLobby();
		Assert.True(EngineLoop.RunUntil(() => PMCore.ActiveSceneName == PMSharedData.LobbyScene && PMComponent.InstanceExists<PMNetwork>(), 5000));
		var session = server.Players[0].Sessions["king_cat"];
		// The remaining spins and the stops are read while in the lobby, as the values the
		// reopened game must show.
		int left = session.featureSpinsLeft;
		var stops = session.featureStops;
		Assert.True(Example.Program.OpenGame("KingCat"));

		Assert.Equal(left, PMSharedData.freeGames);
		var featureReelsets = PMSharedData.GetAllReelsets().Skip(1).ToList();
		// Before the dialog is tapped, the reopened feature reelsets already hold the saved stops.
		Assert.Equal(stops, featureReelsets.Select(r => r.currentSpinStops).ToArray());
		TapFeatureDialog();
		Assert.True(EngineLoop.RunUntil(() => featureReelsets[0].gameObject.activeInHierarchy && PMSharedData.freeGames < left, 5000));
		// The client's feature id matches the session's.
		Assert.Equal(session.featureID, BaseGameNetwork.featureID);
	}
}
