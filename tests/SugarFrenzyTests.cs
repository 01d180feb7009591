using System.Linq;
using TALLALOR.SugarFrenzySS;
using UnityEngine;
using Xunit;

/// <summary>Sugar Frenzy, in SafariSunset: the highlight, the intro, the feature screen, its reelset joined to the gameplay.</summary>
public class SugarFrenzyTests : ClientTest
{
	[Fact]
	public void WinShowsTheIntroThenJoinsTheFeatureReelsetToTheGameplay()
	{
		Open("SafariSunset");
		// Reels 3 to 5 end with the Sugar Frenzy symbol.
		server.SetNextStops("dragon_lines", new[] { 0, 0, 40, 40, 40 });
		Spin();

		Assert.Equal(5, PMSharedData.freeGames);
		// The highlight marks the symbol on the last reel.
		Assert.Equal("Anticipation2", GameObject.Find("UI Root/SugarFrenzyHighlight").GetComponent<Animator>().currentState);
		Assert.True(EngineLoop.RunUntil(() => PMComponent.InstanceExists<SugarFrenzyIntro>(), 500));
		Assert.False(PMComponent.InstanceExists<SugarFrenzyFeature>());

		// The intro's animation ends it, and the feature screen takes its place.
		Assert.True(EngineLoop.RunUntil(() => PMComponent.InstanceExists<SugarFrenzyFeature>(), 500));
		Assert.False(PMComponent.InstanceExists<SugarFrenzyIntro>());
		var feature = PMComponent.GetInstance<SugarFrenzyFeature>(false);
		Assert.Same(feature.mainReelset, PMSharedData.GetAllReelsets().Last());
		Assert.NotNull(feature.mainReelset.GetComponent<SugarFrenzyEventHandler<TALLALOR.safarisunsetSS.Gameplay, TALLALOR.safarisunsetSS.GameNetwork>>());
	}
}
