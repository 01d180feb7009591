using System;
using TALLALOR.SugarFrenzySS;
using UnityEngine;

namespace Example
{
	public static partial class Scenes
	{
		/// <summary>
		/// A game with Sugar Frenzy: the screens' intro and feature screen (a prefab of a reelset of
		/// the game's symbols and a win label), the instantiator closed over the game's types, and
		/// the highlight that watches the main reelset's last reel.
		/// </summary>
		static void SugarFrenzyGame(Transform ui, PMBaseScreens screens, Reelset main, GameServer.GameData data, string shortName)
		{
			if (data.sugarFrenzySymbol == null)
				return;

			screens.sugarFrenzyIntro = Resources.Load<SugarFrenzyIntro>("prefabs/Games/SugarFrenzyIntro");
			var screen = Resources.MakePrefab(new GameObject("SugarFrenzyScreen"));
			var feature = screen.AddComponent<SugarFrenzyFeature>();
			feature.winLabel = Label("WinLabel", screen.transform);
			feature.mainReelset = BuildReelset("Reelset", screen.transform, data, null);
			Resources.MakePrefab(screen);
			screens.sugarFrenzyScreen = feature;

			Type gameplay = GameType(shortName, "Gameplay"), network = GameType(shortName, "GameNetwork");
			var handler = typeof(SugarFrenzyEventHandler<,>).MakeGenericType(gameplay, network);
			Node("SugarFrenzyInstantiator", ui, typeof(SugarFrenzyInstantiator<,,>).MakeGenericType(handler, gameplay, GameType(shortName, "Screens")));
			Node("SugarFrenzyHighlight", ui, typeof(Animator), typeof(SugarFrenzyHighlight)).GetComponent<SugarFrenzyHighlight>().reelset = main;
		}
	}
}
