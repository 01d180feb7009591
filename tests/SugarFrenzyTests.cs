using System.Linq;
using TALLALOR.SugarFrenzySS;
using UnityEngine;
using Xunit;

/// <summary>Sugar Frenzy, in SafariSunset: the highlight, the intro, the feature screen and its spins, resumed, to its end.</summary>
public class SugarFrenzyTests : ClientTest
{
	[Fact]
	public void WinShowsTheIntroThenTheFeatureScreenSpinsItsSubstitutionsToTheEndThenNormalPlayReturns()
	{
		Open("SafariSunset");
		// Reels 3 to 5 end with the Sugar Frenzy symbol.
		server.SetNextStops("dragon_lines", new[] { 0, 0, 40, 40, 40 });
		Spin();
		var session = server.Players[0].Sessions["dragon_lines"];

		Assert.Equal(5, PMSharedData.freeGames);
		// The highlight marks the symbol on the last reel.
		Assert.Equal("Anticipation2", GameObject.Find("UI Root/SugarFrenzyHighlight").GetComponent<Animator>().currentState);
		Assert.True(EngineLoop.RunUntil(() => PMComponent.InstanceExists<SugarFrenzyIntro>(), 500));
		Assert.False(PMComponent.InstanceExists<SugarFrenzyFeature>());

		// The intro's animation ends it, and the feature screen takes the main reelset's place.
		Assert.True(EngineLoop.RunUntil(() => PMComponent.InstanceExists<SugarFrenzyFeature>(), 500));
		Assert.False(PMComponent.InstanceExists<SugarFrenzyIntro>());
		var feature = PMComponent.GetInstance<SugarFrenzyFeature>(false);
		Assert.Equal(new[] { feature.mainReelset }, PMSharedData.GetAllActiveReelsets());
		Assert.NotNull(feature.mainReelset.GetComponent<SugarFrenzyEventHandler<TALLALOR.safarisunsetSS.Gameplay, TALLALOR.safarisunsetSS.GameNetwork>>());

		// Its first spin: one request, the held symbols placed where the trigger showed them.
		Assert.True(EngineLoop.RunUntil(() => SpinRequests == 2 && SpinDone() && PMSharedData.freeGames == 4, 1000));
		Assert.Equal(session.window, Shown(feature.mainReelset));
		Assert.Equal(new[] { "SCAT2", "SCAT2", "SCAT2" }, Enumerable.Range(2, 3).Select(reel => Shown(feature.mainReelset)[reel][0]));

		// The player leaves and comes back: the feature resumes from its intro.
		PMCore.LoadLobby();
		Assert.True(EngineLoop.RunUntil(() => PMCore.ActiveSceneName == PMSharedData.LobbyScene && PMComponent.InstanceExists<PMNetwork>(), 5000));
		Assert.True(Example.Program.OpenGame("SafariSunset"));
		Assert.Equal(4, PMSharedData.freeGames);

		// Each spin posts once and counts down; the last shows the feature's win, which is paid.
		Assert.True(EngineLoop.RunUntil(() => PMSharedData.freeGames == 0 && SpinDone(), 10000));
		Assert.Equal(1 + session.featureSpinsDone, SpinRequests);
		feature = PMComponent.GetInstance<SugarFrenzyFeature>(false);
		Assert.Equal(session.window, Shown(feature.mainReelset));
		Assert.Equal(session.sugarFrenzyWin.ToString("0"), feature.winLabel.text);
		Assert.True(EngineLoop.RunUntil(() => PMSharedData.playerBalance.Value == server.Players[0].balance, 100));

		// Play returns to the main reelset, and the next tap posts one normal spin and takes one bet.
		Assert.True(EngineLoop.RunUntil(() => !PMComponent.InstanceExists<SugarFrenzyFeature>() && !PMComponent.InstanceExists<PMTransition>(), 500));
		Assert.Equal(new[] { MainReelset }, PMSharedData.GetAllActiveReelsets());
		Assert.False(PMNetworkGame.sugarFrenzyFeature);
		Assert.Null(session.sugarFrenzySubs);
		double balance = server.Players[0].balance;
		server.SetNextStops("dragon_lines", server.StopsShowing("dragon_lines", 1, false, "NI", "TE", "J", "Q", "K"));
		Spin();
		Assert.Equal(2 + session.featureSpinsDone, SpinRequests);
		Assert.EndsWith("/spin.php", server.Requests.Last(r => r.EndsWith("spin.php")));
		Assert.Equal(balance - session.lastBet + session.lastWin, server.Players[0].balance, 2);
	}
}
