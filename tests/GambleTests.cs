using UnityEngine;
using Xunit;

/// <summary>A gamble test: a win to gamble, and the choices on the gamble screen.</summary>
public abstract class GambleTest : ClientTest
{
	protected static PMGamble Screen { get { return PMComponent.GetInstance<PMGamble>(false); } }

	protected static bool SpinLocked { get { return GameObject.Find("UI Root/SpinButton").GetComponent<UIImageButton>().IsInactive; } }

	/// <summary>The next spin wins 30: three aces on the middle line, a line bet of 1.</summary>
	protected void NextWinsThirty(string slug)
	{
		server.SetNextStops(slug, server.StopsShowing(slug, server.Game(slug).gameReels, 1, "A", "A", "A", "NI", "TE"));
	}

	/// <summary>That spin, and the gamble opened on its win.</summary>
	protected void SpinAndGamble()
	{
		Spin();
		Assert.Equal(30f, PMSharedData.playerWin.Value);
		Example.Program.Click("UI Root/Gamble");
		Assert.True(PMComponent.InstanceExists<PMGamble>());
	}

	/// <summary>Taps a choice on the gamble screen once it takes one, and waits for the card.</summary>
	protected void Choose(string hotspot, string card)
	{
		server.SetNextCard(card);
		Assert.True(EngineLoop.RunUntil(() => Screen && !Screen.alreadySelected, 500));
		Example.Program.Tap(Screen.transform.Find("Hotspots/" + hotspot).gameObject);
		Assert.True(EngineLoop.RunUntil(() => Screen.transform.Find("Result").gameObject.activeSelf, 500));
	}
}

/// <summary>The colour and suit gamble of a win, and keeping the gambled win.</summary>
public class GambleTests : GambleTest
{

	[Fact]
	public void WinGambledOnRedDoublesAndIsKept()
	{
		Open("KingCat");
		Example.Program.Click("UI Root/Gamble");
		Assert.False(PMComponent.InstanceExists<PMGamble>());

		NextWinsThirty("king_cat");
		SpinAndGamble();
		Assert.True(SpinLocked);
		Choose("Red", "D");
		Assert.Equal("turn_diamonds", Screen.transform.Find("Result").GetComponent<UISprite>().spriteName);
		Assert.True(EngineLoop.RunUntil(() => PMSharedData.playerWin.Value == 60f, 200));

		Assert.True(EngineLoop.RunUntil(() => !Screen.alreadySelected, 500));
		Example.Program.Tap(Screen.transform.Find("KeepWin").gameObject);
		Assert.True(EngineLoop.RunUntil(() => !PMComponent.InstanceExists<PMGamble>(), 500));
		Assert.Contains("games/king_cat/spin_gamble_finish.php", server.Requests);
		Assert.Equal(server.StartBalance - 20 + 60, server.Players[0].balance, 2);
		Assert.True(EngineLoop.RunUntil(() => PMSharedData.playerBalance.Value == server.Players[0].balance, 500));
		Assert.False(SpinLocked);
		// The music the gamble paused plays again.
		Assert.True(PMMusicSource.instance.IsPlaying());
	}

	[Fact]
	public void SuitPaysFourTimesAndALossTakesTheWholeWin()
	{
		Open("KingCat");
		NextWinsThirty("king_cat");
		SpinAndGamble();

		Choose("Clubs", "C");
		Assert.True(EngineLoop.RunUntil(() => PMSharedData.playerWin.Value == 120f, 200));
		Assert.Equal("turn_clubs_small", Screen.transform.Find("History/Item0").GetComponent<UISprite>().spriteName);

		Choose("Red", "S");
		Assert.True(EngineLoop.RunUntil(() => !PMComponent.InstanceExists<PMGamble>(), 500));
		Assert.Equal(0f, PMSharedData.playerWin.Value);
		Assert.Equal(server.StartBalance - 20, server.Players[0].balance, 2);
		Assert.True(EngineLoop.RunUntil(() => PMSharedData.playerBalance.Value == server.Players[0].balance, 500));
		Assert.False(SpinLocked);
	}

	[Fact]
	public void WinIsKeptByItselfAtTheMaximumOfGambles()
	{
		Open("KingCat");
		NextWinsThirty("king_cat");
		SpinAndGamble();
		int max = Screen.maxGambles;

		for (int round = 0; round < max; round++)
			Choose("Black", "S");

		Assert.True(EngineLoop.RunUntil(() => !PMComponent.InstanceExists<PMGamble>(), 500));
		Assert.Contains("games/king_cat/spin_gamble_finish.php", server.Requests);
		Assert.Equal(server.StartBalance - 20 + 30 * (1 << max), server.Players[0].balance, 2);
	}
}

/// <summary>The gamble of a classic game (SafariSunset without its SS session starter).</summary>
public class ClassicGambleTests : GambleTest
{
	public ClassicGambleTests()
	{
		PlayClassic();
	}

	[Fact]
	public void SuitChoiceGoesToTheClassicPathAndIsKept()
	{
		NextWinsThirty("dragon_lines");
		Open("SafariSunset");
		SpinAndGamble();
		Choose("Hearts", "H");
		Assert.Contains("g/add_game_spin_gamble.php", server.Requests);
		Assert.True(EngineLoop.RunUntil(() => PMSharedData.playerWin.Value == 120f && !Screen.alreadySelected, 500));

		Example.Program.Tap(Screen.transform.Find("KeepWin").gameObject);
		Assert.True(EngineLoop.RunUntil(() => !PMComponent.InstanceExists<PMGamble>(), 500));
		Assert.Contains("g/gamble_finish.php", server.Requests);
		Assert.Equal(server.StartBalance - 20 + 120, server.Players[0].balance, 2);

		// The kept win shows on: a new gamble on it is refused by the server, and the last card
		// does not count again.
		Example.Program.Click("UI Root/Gamble");
		Example.Program.Tap(Screen.transform.Find("Hotspots/Hearts").gameObject);
		Assert.True(EngineLoop.RunUntil(() => !Screen.alreadySelected, 500));
		Assert.False(Screen.transform.Find("Result").gameObject.activeSelf);
		Assert.Equal(120f, PMSharedData.playerWin.Value);
	}
}
