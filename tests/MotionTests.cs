/*
 * Checks motion and sound code on objects each test builds itself. Every test starts from the
 * empty engine that EngineTest sets up, and time passes only through EngineLoop frames, so each
 * frame count below sets where a fade or animation has got to. The music test sets volumes through
 * PMPlayerPrefs before PMMusicSource is created. The transition tests share ShowAndRelease. The
 * sprite sheet tests build their materials with Sheet.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>Counts the transition callbacks that reach it.</summary>
public class TransitionCallbackProbe : MonoBehaviour
{
	/// <summary>
	/// Static, so it outlives the probe's object and any earlier test; the test that reads it sets
	/// it back to 0 first.
	/// </summary>
	public static int staticCalls;
	public int calls;
	public static void StaticDone() { staticCalls++; }
	public void Done() { calls++; }
}

/// <summary>The music channels, the transitions and the frame animations, on objects of their own.</summary>
public class MotionTests : EngineTest
{
	[Fact]
	public void MusicCrossfadesAndEffectsStopWithTheirObject()
	{
		PMPlayerPrefs.SetFloat("MusicVolume", 0.8f);
		PMPlayerPrefs.SetFloat("SoundVolume", 0.4f);
		var music = new GameObject("Music").AddComponent<PMMusicSource>();
		var channels = music.GetComponents<AudioSource>();
		// The effect channel takes the sound volume, 0.4, not the music volume, 0.8.
		Assert.Equal(0.4f, channels[PMMusicSource.EFFECT_CHANNEL].volume);

		music.PlaySound(new AudioClip { name = "Game" }, true);
		music.PlayCrossfadeSound(new AudioClip { name = "Feature" }, 2f, true);
		EngineLoop.RunFrames(50);
		// After 50 frames of the 2 second crossfade, both channels sit near 0.4, half of the 0.8
		// music volume: Feature fading in, Game fading out.
		Assert.InRange(channels[0].volume, 0.38f, 0.42f);
		Assert.InRange(channels[1].volume, 0.38f, 0.42f);

		// A crossfade before the last one ends cuts off the clip still fading out.
		music.PlayCrossfadeSound(new AudioClip { name = "Bonus" }, 2f, true);
		// The new clip goes on channel 0, and channel 1 keeps Feature from its volume of about
		// 0.4.
		Assert.Equal("Bonus", channels[0].clip.name);
		EngineLoop.RunFrames(50);
		// Feature fades from about 0.4 to 0 over the new fade, so it is near 0.2 after 50 frames
		// while Bonus climbs to about 0.4.
		Assert.InRange(channels[1].volume, 0.18f, 0.22f);
		Assert.InRange(channels[0].volume, 0.38f, 0.42f);
		// 101 frames in all, one more than the 100 the fade takes in these figures, so the fade
		// has finished and Feature is stopped.
		EngineLoop.RunFrames(51);
		Assert.False(channels[1].isPlaying);
		Assert.Equal(0.8f, channels[0].volume, 3);

		// The gamble's pause and its return.
		music.Pause();
		Assert.False(music.IsPlaying());
		music.Resume();
		Assert.True(channels[0].isPlaying);
		Assert.False(channels[1].isPlaying);

		var owner = new GameObject("Owner");
		// The looping effect is tied to owner, so disabling owner below has to stop it.
		music.PlaySound(new AudioClip { name = "Loop" }, true, true, owner);
		music.PlayOneShot(new AudioClip { name = "Bell" });
		Assert.True(music.IsPlaying(PMMusicSource.EFFECT_CHANNEL));
		Assert.Equal("Bell", channels[PMMusicSource.EFFECT_ONE_SHOT].lastOneShot.name);
		// The effect stops with its object while the music crossfades; the crossfade runs on.
		music.PlayCrossfadeSound(new AudioClip { name = "Finale" }, 2f, true);
		owner.SetActive(false);
		EngineLoop.Frame();
		Assert.False(music.IsPlaying(PMMusicSource.EFFECT_CHANNEL));
		Assert.True(music.IsPlaying());
		// Finale crossfades onto channel 1 and ends at the full 0.8, and channel 0 is stopped.
		EngineLoop.RunFrames(101);
		Assert.False(channels[0].isPlaying);
		Assert.Equal(0.8f, channels[1].volume, 3);
	}

	/// <summary>Shows a hidden dialog with the transition, then releases it with another.</summary>
	static void ShowAndRelease<T>() where T : PMTransition
	{
		// The dialog starts inactive so the test can check that it stays hidden while the
		// transition covers it.
		var dialog = new GameObject("Help").AddComponent<PMHelpScreen>();
		dialog.gameObject.SetActive(false);

		PMTransition.CreateTransition<T>(dialog);
		EngineLoop.RunFrames(5);
		Assert.True(PMComponent.InstanceExists<PMTransition>());
		Assert.False(dialog.gameObject.activeSelf);
		Assert.True(EngineLoop.RunUntil(() => !PMComponent.InstanceExists<PMTransition>(), 200));
		Assert.True(dialog.gameObject.activeSelf);

		dialog.ReleaseWithTransition<T>();
		Assert.True(EngineLoop.RunUntil(() => !PMComponent.InstanceExists<PMTransition>(), 200));
		// The comparison uses Unity's overloaded equality, which is true for a destroyed object,
		// so this checks that the release destroyed the dialog.
		Assert.True(dialog == null);
	}

	[Fact]
	public void SandTransitionShowsAndReleasesADialog()
	{
		ShowAndRelease<PMSandTransition>();

		// The completion callback runs when static, and not when its component was destroyed.
		TransitionCallbackProbe.staticCalls = 0;
		var probe = new GameObject("Probe").AddComponent<TransitionCallbackProbe>();
		// Each transition gets its own callback; the probe is destroyed before either completes,
		// so only the static one may count.
		PMTransition.CreateTransition<PMSandTransition>(() => { }).onTransitionCompleted = TransitionCallbackProbe.StaticDone;
		PMTransition.CreateTransition<PMSandTransition>(() => { }).onTransitionCompleted = probe.Done;
		Object.Destroy(probe.gameObject);
		Assert.True(EngineLoop.RunUntil(() => !PMComponent.InstanceExists<PMTransition>(), 200));
		Assert.Equal(1, TransitionCallbackProbe.staticCalls);
		Assert.Equal(0, probe.calls);
	}

	[Fact]
	public void SlicesTransitionShowsAndReleasesADialog()
	{
		ShowAndRelease<PMSlicesTransition>();
	}

	/// <summary>
	/// Page n uses the texture property _MainTex, _MainTex1, and so on, with a texture of 512
	/// &gt;&gt; n pixels a side. Its texture scale gives the grid: a scale of 0.5 means 2 by 2
	/// frames.
	/// </summary>
	static Material Sheet(params float[] gridScales)
	{
		var material = new Material(Shader.Find("Pokie Magic/Sprite Sheet"));
		material.SetFloat("Animated", 1f);
		for (int page = 0; page < gridScales.Length; page++)
		{
			string name = "_MainTex" + (page > 0 ? page.ToString() : "");
			material.SetTexture(name, new Texture2D(512 >> page, 512 >> page));
			material.SetTextureScale(name, new Vector2(gridScales[page], gridScales[page]));
		}
		return material;
	}

	[Fact]
	public void SpriteSheetFindsEachFrameInItsSource()
	{
		var frame = new Material(Shader.Find("Pokie Magic/Sprite Sheet"));

		// An XML sheet over two textures: frames by the number in their names, y from the bottom,
		// trimmed frames centred in their full size, rotated ones turned back.
		var sheet = new SpriteSheet { material = Sheet(1f, 1f) };
		sheet.definition = new TextAsset(
			"<sheet><page height='512' prefix='coin_'>" +
			"<s n='coin_01.png' x='100' y='0' w='100' h='50'/>" +
			"<s n='coin_00.png' x='0' y='10' w='100' h='100' oX='2' oY='3' oW='110' oH='120'/>" +
			"</page><page height='256' prefix='coin_'><s n='coin_02.png' x='0' y='0' w='60' h='40' r='y'/></page></sheet>");
		// Three frames, one per s element. FrameWidth is the largest full width, the oW of 110.
		Assert.Equal(3, sheet.MaxFrames);
		Assert.Equal(110, sheet.FrameWidth);
		sheet.SetCurrentFrame(frame, 0);
		// coin_00 is frame 0 although it is listed second. Its y is counted from the bottom: 512 -
		// 10 - 100 = 402.
		Assert.Equal(new Vector2(0f, 402f / 512f), frame.mainTextureOffset);
		Assert.Equal(new Vector2(100f / 512f, 100f / 512f), frame.mainTextureScale);
		// The trimmed frame is centred in its full size: (110 - 100) / 2 = 5, less oX 2, gives -3
		// over the width 110. In height, (120 - 100) / 2 = 10, less oY 3, gives 7 over 120.
		Assert.Equal(-3f / 110f, frame.GetFloat("offsetWidth"), 5);
		Assert.Equal(7f / 120f, frame.GetFloat("offsetHeight"), 5);
		sheet.SetCurrentFrame(frame, 2);
		Assert.Equal(256, frame.mainTexture.width);
		Assert.Equal(90f, frame.GetFloat("rotation"));
		// On the 256 page, 256 - 0 - the h of 40 gives 216, even with the frame rotated.
		Assert.Equal(new Vector2(0f, 216f / 256f), frame.mainTextureOffset);

		// A grid of 4 frames, then one of 16 on the next page.
		sheet = new SpriteSheet { material = Sheet(0.5f, 0.25f) };
		// Page 0 holds 4 frames (scale 0.5) and page 1 holds 16 (scale 0.25), 20 in all. Frame 5
		// is the second frame of page 1: x 0.25, top row 1 - 0.25 = 0.75.
		Assert.Equal(20, sheet.MaxFrames);
		sheet.SetCurrentFrame(frame, 5);
		Assert.Equal(256, frame.mainTexture.width);
		Assert.Equal(new Vector2(0.25f, 0.75f), frame.mainTextureOffset);

		// One sprite of an NGUI atlas, counted from the top.
		var atlas = new GameObject("Atlas").AddComponent<UIAtlas>();
		atlas.spriteMaterial = new Material(Shader.Find("Unlit/Transparent")) { mainTexture = new Texture2D(256, 256) };
		sheet = new SpriteSheet { atlas = atlas, sprite = new UIAtlas.Sprite { inner = new Rect(64, 32, 32, 16) } };
		sheet.SetCurrentFrame(frame, 0);
		// On the 256 atlas, x is 64 / 256 = 0.25 and y counted from the top is (256 - 32 - 16) /
		// 256 = 0.8125. The scale is 32 / 256 and 16 / 256.
		Assert.Equal(new Vector2(0.25f, 0.8125f), frame.mainTextureOffset);
		Assert.Equal(new Vector2(0.125f, 0.0625f), frame.mainTextureScale);

		// A Unity sprite's rectangle.
		sheet = new SpriteSheet { _2DSprite = Sprite.Create(new Texture2D(128, 128), new Rect(32, 64, 32, 32), Vector2.zero) };
		sheet.SetCurrentFrame(frame, 0);
		// The sprite rectangle divided by the 128 texture: (32, 64) gives (0.25, 0.5) and size 32
		// gives 0.25.
		Assert.Equal(new Vector2(0.25f, 0.5f), frame.mainTextureOffset);
		Assert.Equal(new Vector2(0.25f, 0.25f), frame.mainTextureScale);
	}

	[Fact]
	public void AnimationsStepTheirFramesAndTint()
	{
		var shared = Sheet(0.5f);
		var logo = Example.Scenes.Node("Logo", null, typeof(MeshRenderer));
		logo.GetComponent<Renderer>().sharedMaterial = shared;
		var sheetAnimation = logo.AddComponent<SpriteSheetAnimation>();
		sheetAnimation.loop = false;

		// Half a frame a step, stopping on the last of the four.
		EngineLoop.RunFrames(3);
		// Reading material gives the renderer its own material, which the animation's offsets are
		// checked on.
		var own = logo.GetComponent<Renderer>().material;
		Assert.Equal(new Vector2(0.5f, 0.5f), own.mainTextureOffset);
		EngineLoop.RunFrames(10);
		// With loop off, the animation stops on frame 3 of the 2 by 2 grid, the bottom right cell
		// at (0.5, 0).
		Assert.Equal(3f, sheetAnimation.frame);
		Assert.Equal(new Vector2(0.5f, 0f), own.mainTextureOffset);

		var arrow = Example.Scenes.Node("Arrow", null, typeof(UITiledSprite), typeof(SpriteAnimation)).GetComponent<SpriteAnimation>();
		arrow.maxFrames = 4;
		// Frame 0 holds for 17 frames and has moved to frame 1 by 23.
		EngineLoop.RunFrames(17);
		Assert.Equal(0, arrow.GetComponent<UITiledSprite>().frameID);
		EngineLoop.RunFrames(6);
		Assert.Equal(1, arrow.GetComponent<UITiledSprite>().frameID);

		var tinted = Example.Scenes.Node("Tinted", null, typeof(MeshRenderer));
		tinted.GetComponent<Renderer>().sharedMaterial = shared;
		tinted.AddComponent<ChangeColor>();
		EngineLoop.Frame();
		Assert.Equal(Color.yellow, tinted.GetComponent<Renderer>().material.GetColor("_TintColor"));
	}
}
