/*
 * Finishes the WW game's scene after the shared game build. It skips any gameplay that is not
 * WWGameplay, then loads the bonus, help and gamble prefabs into the screens component and gives
 * the wild and scatter symbols 3D prefabs. It builds a Scene node whose WWMainAnimations fields
 * point at new child nodes, and adds a help button. It also adds components to the spin button and
 * win display already under the UI root.
 */
using UnityEngine;

namespace Example
{
	/// <summary>
	/// The WW game's part of the scenes: its bonus, help and gamble screens, the scene's ambient
	/// animations (firefly, tree eyes, spider, cat) and glow, the help button, and the spin button's
	/// and the win's own pieces.
	/// </summary>
	public static partial class Scenes
	{
		static partial void WitchyWinsGame(Transform ui, Component gameplay, GameServer.GameData data, string shortName)
		{
			// The test is on the gameplay component's type, so every other game returns here with
			// nothing added.
			if (!(gameplay is WWGameplay))
				return;

			var screens = ui.Find("Screens").GetComponent<WWScreens>();
			screens.witchesRichesFeature = Resources.Load<WWWitchesRichesFeature>("prefabs/WitchyWins/WitchesRiches");
			screens.helpScreen = Resources.Load<PMHelpScreen>("prefabs/WitchyWins/HelpScreen");
			screens.gambleScreen = Resources.Load<WWGamble>("prefabs/WitchyWins/GambleScreen");
			// The spider and the spin button both use this one explosion prefab.
			var explosion = Resources.Load<GameObject>("prefabs/WitchyWins/Explosion");

			// The wild and the scatter are 3D symbols, with their own controllers.
			var symbols = ui.Find("Reels/Reelset").GetComponent<SymbolManager>();
			symbols.GetSymbolData(symbols.GetSymbolID(data.wild)).prefab3d = Resources.Load<GameObject>("prefabs/WitchyWins/Wild");
			symbols.GetSymbolData(symbols.GetSymbolID(data.scatter)).prefab3d = Resources.Load<GameObject>("prefabs/WitchyWins/Scatter");

			var scene = Node("Scene", ui);
			// Kept inactive while components are added and their fields filled, so Unity runs
			// their Awake only once activation below sees the finished setup.
			scene.SetActive(false);
			var anims = scene.AddComponent<WWMainAnimations>();
			anims.fireFly = Node("FireFly", scene.transform, typeof(Animation));
			anims.eyes = new[] { Node("Eyes1", scene.transform, typeof(Animation)).GetComponent<Animation>(), Node("Eyes2", scene.transform, typeof(Animation)).GetComponent<Animation>() };
			anims.spider = Node("Spider", scene.transform);
			Node("Thread", anims.spider.transform, typeof(Animation));
			var spiderUp = anims.spider.AddComponent<WWSpiderUp>();
			spiderUp.explosionPrefab = explosion;
			spiderUp.explosionTransform = anims.spider.transform;
			spiderUp.expTime = 1f;
			spiderUp.spiderSound = Resources.Load<AudioClip>("sounds/Spider");
			anims.cat = Node("Cat", scene.transform, typeof(Animator), typeof(WWCatClick)).GetComponent<Animator>();
			Node("Glow", scene.transform, typeof(UITexture), typeof(WWShowGlow));
			scene.SetActive(true);

			Node("Help", ui, typeof(UIImageButton), typeof(WWHelpScreenShow));

			// Game creates SpinButton and PlayerWin before calling this method, so both lookups
			// find an object.
			var spin = ui.Find("SpinButton").gameObject;
			spin.AddComponent<Animation>();
			var button = spin.AddComponent<WWSpinButton>();
			button.explosionPrefab = explosion;
			button.explosionTransform = spin.transform;
			button.startSound = Resources.Load<AudioClip>("sounds/GameStart");
			button.idleSound = Resources.Load<AudioClip>("sounds/SpinIdle");

			ui.Find("PlayerWin").gameObject.AddComponent<WWTerminateCount>();
		}
	}
}
