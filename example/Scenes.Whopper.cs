using System.Collections.Generic;
using UnityEngine;

namespace Example
{
	public static partial class Scenes
	{
		/// <summary>
		/// A whopper game: the overlay reelset whose whopper covers the reels the wilds fill, the wild
		/// kept as a sticky symbol through the free games, and the feature's reelset with its own
		/// overlay, shown only in the feature. WildFireRiches has its own big-win banner.
		/// </summary>
		static partial void WhopperGame(Transform ui, Component gameplay, GameServer.GameData data, string shortName)
		{
			if (data.whopperReels == null)
				return;

			var overlays = new List<string> { "EMPTY", "4x1", "4x1x1", "4x1x0x1", "4x1x1x1" };
			var handler = GameType(shortName, "EventHandler");
			var reels = ui.Find("Reels");
			var reelsets = (List<Reelset>)gameplay.GetType().GetField("reelsets").GetValue(gameplay);
			var main = reelsets[0];
			var whopper = BuildOverlayReelset("Whopper", reels, overlays, 5, data.rows);
			SetFields(main.GetComponent(handler), "whopperReelset", whopper, "stickySymbols", new List<string> { data.wild });

			var feature = Node("Feature", reels);
			feature.SetActive(false);
			var featureReelset = BuildReelset("FeatureReelset", feature.transform, data, handler);
			SetFields(featureReelset.GetComponent(handler), "whopperReelset", BuildOverlayReelset("FeatureWhopper", feature.transform, overlays, 5, data.rows),
				"stickySymbols", new List<string> { data.wild });

			SetFields(gameplay, "normalPlayObjects", new List<GameObject> { main.gameObject, whopper.gameObject }, "featureObjects", new List<GameObject> { feature });
			reelsets.Add(featureReelset);

			if (shortName.StartsWith("wild_fire_riches"))
				ui.Find("Screens").GetComponent<PMBaseScreens>().bigWin = Resources.Load<PMBigWin>("prefabs/Games/WildFire/BigWin");
		}
	}
}
