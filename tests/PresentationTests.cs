using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>What the player sees and hears of the game: dialogs fading, sounds, animations, the win.</summary>
public class PresentationTests : ClientTest
{
	static List<ReelsetTypes.ReelData> Reels(Reelset reelset)
	{
		return (List<ReelsetTypes.ReelData>)typeof(ReelsetCore).GetField("reels", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(reelset);
	}

	[Fact]
	public void ShopFadesInOverTheGameAndOutOnClose()
	{
		server.StartBalance = 10;
		Open("SafariSunset");

		Example.Program.Click("UI Root/SpinButton");
		var fade = (PMFadeTransition)PMComponent.GetInstance<PMTransition>(false);

		// Under way the shop stays hidden under the fade, whose collider takes the taps.
		EngineLoop.RunFrames(10);
		var shop = PMComponent.GetInstance<PMShopScreen>(false);
		Assert.InRange(fade.position, 0.1f, 0.9f);
		Assert.False(shop.gameObject.activeSelf);
		Assert.NotNull(fade.GetComponent<BoxCollider>());
		Assert.True(PMComponent.ModalExists);

		Assert.True(EngineLoop.RunUntil(() => !PMComponent.InstanceExists<PMTransition>(), 100));
		Assert.True(shop.gameObject.activeSelf);

		Example.Program.Click("UI Root/ShopScreen(Clone)/Close");
		Assert.True(PMComponent.InstanceExists<PMTransition>());
		Assert.True(EngineLoop.RunUntil(() => !PMComponent.InstanceExists<PMTransition>(), 100));
		Assert.True(shop == null);
		Assert.False(PMComponent.ModalExists);
	}

	[Fact]
	public void ReelsLandWithTheirSoundsAndFreeGamesCrossfadeTheMusic()
	{
		// The player's music volume, kept from an earlier run.
		PMPlayerPrefs.SetFloat("MusicVolume", 0.5f);
		Open("SafariSunset");
		var channels = PMMusicSource.instance.GetComponents<AudioSource>();
		Assert.Equal("GameMusic", channels[0].clip.name);
		Assert.True(channels[0].isPlaying);

		server.SetNextStops("dragon_lines", server.StopsShowing("dragon_lines", 1, false, "NI", "TE", "SC", "SC", "SC"));
		Spin();

		// Five landings, and on each scatter reel the sound of the scatters so far.
		var effects = channels[PMMusicSource.EFFECT_ONE_SHOT];
		Assert.Equal(8, effects.oneShotCount);
		Assert.Equal("Scatter3", effects.lastOneShot.name);

		// The feature's intro stops the music; the feature music starts once it is tapped.
		TapFeatureDialog();
		Assert.True(EngineLoop.RunUntil(() => channels[1].isPlaying, 2000));
		Assert.Equal("FeatureMusic", channels[1].clip.name);

		// Back in normal play the game music crossfades in over the feature music.
		Assert.True(EngineLoop.RunUntil(() => channels[0].isPlaying, 60000));
		Assert.Equal("GameMusic", channels[0].clip.name);
		EngineLoop.RunFrames(25);
		Assert.True(channels[1].isPlaying);
		Assert.InRange(channels[0].volume, 0.2f, 0.3f);
		Assert.InRange(channels[1].volume, 0.2f, 0.3f);

		Assert.True(EngineLoop.RunUntil(() => !channels[1].isPlaying, 50));
		Assert.Equal(0.5f, channels[0].volume, 3);
	}

	[Fact]
	public void WinningSymbolsPlayTheirSpriteSheetsAndAnimations()
	{
		Open("SafariSunset");
		var symbols = MainReelset.symbols;
		symbols.GetSymbolData(symbols.GetSymbolID("A")).prefab3d = Resources.Load<GameObject>("tests/Symbol3D");
		server.SetNextStops("dragon_lines", server.StopsShowing("dragon_lines", 1, false, "WI", "A", "A", "NI", "TE"));

		Spin();

		// The wild steps through the frames of its 4 by 4 sheet.
		var wild = Reels(MainReelset)[0].symbols[Reels(MainReelset)[0].VisibleToReel(1)];
		Assert.True(EngineLoop.RunUntil(() => wild.animated, 200));
		var offsets = new HashSet<Vector2>();
		Assert.True(EngineLoop.RunUntil(() => offsets.Add(wild.material.mainTextureOffset) && offsets.Count == 16, 200));

		// The aces are 3D symbols: their controllers flip their sparkle on and play their glow.
		var aces = Object.FindObjectsOfType<SymbolController>().Where(c => c.transform.parent.name.StartsWith("(1,1)") || c.transform.parent.name.StartsWith("(2,1)")).OrderBy(c => c.transform.parent.name).ToList();
		Assert.Equal(2, aces.Count);
		foreach (var ace in aces)
		{
			Assert.True(ace.transform.Find("Sparkle").gameObject.activeSelf);
			Assert.Equal(2f, ace.transform.Find("Glow").GetComponent<Animation>()["Glow"].speed);
		}

		// Each symbol's cameras look at its own slot, the left reel's further left.
		var cameras = aces.Select(a => Object.FindObjectsOfType<PMCameraController>().Single(c => c.name.Contains(a.transform.parent.name.Substring(0, 5))).clipCameras[0]).ToList();
		Assert.True(cameras[0].pixelRect.x < cameras[1].pixelRect.x);

		server.SetNextStops("dragon_lines", server.StopsShowing("dragon_lines", 1, false, "NI", "TE", "J", "NI", "TE"));
		Spin();
		Assert.True(EngineLoop.RunUntil(() => aces.All(a => !a.transform.Find("Sparkle").gameObject.activeSelf), 50));
	}

	[Fact]
	public void WinCountsUpAndATapCompletesIt()
	{
		Open("SafariSunset");
		var label = GameObject.Find("UI Root/PlayerWin/Value").GetComponent<UILabel>();
		var stops = server.StopsShowing("dragon_lines", 1, false, "A", "A", "A", "NI", "TE");
		server.SetNextStops("dragon_lines", stops);

		Example.Program.Click("UI Root/SpinButton");
		var shown = new List<int>();
		Assert.True(EngineLoop.RunUntil(() => { shown.Add(int.Parse(label.text)); return label.text == "30"; }, 2000));
		shown.RemoveAll(value => value == 0);
		Assert.True(shown.Count > 10);
		Assert.Equal(shown.OrderBy(value => value), shown);

		Assert.True(EngineLoop.RunUntil(SpinDone, 2000));
		server.SetNextStops("dragon_lines", stops);
		Example.Program.Click("UI Root/SpinButton");
		Assert.True(EngineLoop.RunUntil(() => label.text != "0" && label.text != "30", 2000));
		Example.Program.Click("UI Root/PlayerWin");
		Assert.Equal("30", label.text);
	}

	[Fact]
	public void LoginShowsTheVersionThenALevelCommentFromTheStringTable()
	{
		// An earlier run turned the level comments on.
		PMPlayerPrefs.SetInt("UpdateMessages", 1);

		PMNetworkCore.ForceTestServer(server.Url);
		Example.Scenes.Register();
		UnityEngine.SceneManagement.SceneManager.LoadScene(PMSharedData.LobbyScene);
		Assert.True(EngineLoop.RunUntil(() => PMComponent.InstanceExists<PMLoadingIndicator>(), 2000));
		Assert.Equal(Application.version, PMComponent.GetInstance<PMLoadingIndicator>(false).version.text);
		Assert.True(EngineLoop.RunUntil(() => PMNetworkCore.playerAuthed && PMSharedData.nextLevel.Value != "", 20000));

		var table = JObject.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(Resources.root, "strings", "Strings.json")));
		var comments = Enumerable.Range(1, 38).Select(i => ((string)table["levelcomment-" + i]["en"]).Replace("%nextlevel%", "Bronze 2"));
		Assert.Contains(GameObject.Find("UI Root/PlayerProgress/Progress Text").GetComponent<UILabel>().text, comments);
	}
}

/// <summary>A WebGL player: its prefs live in the page's localStorage.</summary>
public class WebPrefsTests : ClientTest
{
	public WebPrefsTests()
	{
		WebPage.Open();
		Set(typeof(PMPlayerPrefs), "backend", null);
	}

	public override void Dispose()
	{
		// Written out, so that the dropped store leaves its finalizer nothing to save.
		PMPlayerPrefs.Save();
		Application.platform = RuntimePlatform.LinuxPlayer;
		Application.externalEvalHandler = null;
		Set(typeof(PMPlayerPrefs), "backend", null);
		base.Dispose();
	}

	[Fact]
	public void PrefsKeptInThePageLogTheSamePlayerInOnTheNextRun()
	{
		Assert.True(Start());
		var saved = JObject.Parse(WebPage.LocalStorage[Application.productName]);
		Assert.Equal(server.Players[0].id, (string)saved["id"]);
		Assert.NotNull(saved["tokenkey"]);

		// The next run: a new player on the same page, with none of the last run's state.
		PMPlayerPrefs.Save();
		EngineLoop.Reset();
		PMComponent.ClearAll();
		typeof(ClientTest).GetMethod("ForgetClient", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
		Set(typeof(PMPlayerPrefs), "backend", null);

		Assert.True(Start());
		Assert.Single(server.Players);
		Assert.Equal(server.Players[0].id, PMSharedData.currentPlayerID.Value);

		// A deleted key is gone from the page once saved.
		PMPlayerPrefs.DeleteKey("tokenkey");
		PMPlayerPrefs.Save();
		Assert.Null(JObject.Parse(WebPage.LocalStorage[Application.productName])["tokenkey"]);
	}
}
