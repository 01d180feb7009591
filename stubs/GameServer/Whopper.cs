// The game server stand-in's whopper games (MayanGold, MotzaMagic, PurePlatinum, WildFireRiches): cash roses, sticky symbols and whopper substitutions.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		/// <summary>What a feature keeps from spin to spin: the roses' cells and the reels a wild filled.</summary>
		class WhopperFeature
		{
			public readonly List<int[]> roses = new List<int[]>();
			public readonly HashSet<int> wildReels = new HashSet<int>();
		}

		/// <summary>By feature id.</summary>
		readonly Dictionary<string, WhopperFeature> whopperFeatures = new Dictionary<string, WhopperFeature>();

		/// <summary>
		/// A wild on one of the whopper reels fills that reel. In the feature a rose that lands stays
		/// in its cell, and a filled reel stays wild, until the free games end; the reply lists the
		/// roses kept ("&lt;game&gt;_roses") and, for MayanGold, which of its reels were wild before the
		/// spin ("mayan_wilds" {"0": reel 3, "1": reel 4}). Every changed cell, roses first, goes out
		/// as "&lt;game&gt;_subs" {k: {"0": reel, "1": row, "2": symbol}}.
		/// </summary>
		void WhopperRules(GameData game, GameSession session, string[][] window, JObject data, SpinKind kind)
		{
			if (game.whopperReels == null)
				return;

			var kept = new WhopperFeature();
			if (kind != SpinKind.Normal && !whopperFeatures.TryGetValue(session.featureID, out kept))
				whopperFeatures[session.featureID] = kept = new WhopperFeature();

			var subs = new JObject();
			if (kind != SpinKind.Normal && game.rosesField != null)
			{
				for (int reel = 0; reel < window.Length; reel++)
					for (int row = 0; row < window[reel].Length; row++)
						if (window[reel][row] == game.rose && !kept.roses.Any(r => r[0] == reel && r[1] == row))
							kept.roses.Add(new[] { reel, row });
				var roses = new JObject();
				foreach (var rose in kept.roses)
				{
					Add(roses, Cell(rose[0], rose[1], game.rose));
					Add(subs, Cell(rose[0], rose[1], game.rose));
					window[rose[0]][rose[1]] = game.rose;
				}
				data[game.rosesField] = roses;
			}

			var wilds = new JObject();
			var reels = game.whopperReels.Split(',').Select(int.Parse).ToArray();
			for (int i = 0; i < reels.Length; i++)
			{
				int reel = reels[i];
				wilds[i.ToString(CultureInfo.InvariantCulture)] = kept.wildReels.Contains(reel);
				if (!kept.wildReels.Contains(reel) && !window[reel].Contains(game.wild))
					continue;
				for (int row = 0; row < window[reel].Length; row++)
				{
					Add(subs, Cell(reel, row, game.wild));
					window[reel][row] = game.wild;
				}
				if (kind != SpinKind.Normal)
					kept.wildReels.Add(reel);
			}
			if (kind != SpinKind.Normal && game.wildsField != null)
				data[game.wildsField] = wilds;
			data[game.subsField] = subs;
		}

		static JObject Cell(int reel, int row, string symbol)
		{
			return new JObject { ["0"] = reel, ["1"] = row, ["2"] = symbol };
		}

		/// <summary>Adds to a reply list keyed "0", "1"...</summary>
		static void Add(JObject list, JObject item)
		{
			list[list.Count.ToString(CultureInfo.InvariantCulture)] = item;
		}
	}
}
