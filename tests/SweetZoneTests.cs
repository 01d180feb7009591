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
		server.SetNextStops("king_cat", server.StopsShowing("king_cat", game.gameReels, 1, "NI", "TE", "TR", "J", "Q"));

		Spin();

		// The middle trigger fills reel 2 with wilds; the trigger itself is gone.
		var shown = Shown(MainReelset);
		Assert.Equal(new[] { "WI", "WI", "WI" }, shown[2]);
		var network = (TALLALOR.kingcatSS.GameNetwork)PMNetwork.Instance;
		Assert.Equal(3, network.gameSubs[0].Count);
		Assert.True(EngineLoop.RunUntil(() => PMSharedData.playerBalance.Value == server.Players[0].balance, 100));
	}
}

public class FeatureFlowTests : ClientTest
{
	[Fact]
	public void FeatureIsEnteredThroughItsDialogSpunOnItsReelsetsAndLeft()
	{
		Open("KingCat");
		var game = server.Game("king_cat");
		server.SetNextStops("king_cat", server.StopsShowing("king_cat", game.gameReels, 1, "SC", "SC", "SC", "NI", "TE"));

		Spin();
		Assert.Equal(10, PMSharedData.freeGames);
		TapFeatureDialog();

		var featureReelsets = PMSharedData.GetAllReelsets().Skip(1).ToList();
		Assert.True(EngineLoop.RunUntil(() => featureReelsets.All(r => r.gameObject.activeInHierarchy) && SpinRequests >= 2 && SpinDone(), 5000));
		Assert.False(MainReelset.gameObject.activeInHierarchy);
		var session = server.Players[0].Sessions["king_cat"];
		Assert.Equal(session.featureStops, featureReelsets.Select(r => r.currentSpinStops).ToArray());
		Assert.Equal(game.featureReelSets, featureReelsets.Select(r => r.currentReelIDs).ToArray());

		Assert.True(EngineLoop.RunUntil(() => PMSharedData.freeGames == 0 && !Gameplay.FeatureRunning() && MainReelset.gameObject.activeInHierarchy, 60000));
		Assert.False(featureReelsets[0].gameObject.activeInHierarchy);
		Assert.True(EngineLoop.RunUntil(() => PMSharedData.playerBalance.Value == server.Players[0].balance, 100));
	}
}
