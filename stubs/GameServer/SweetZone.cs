// The game server stand-in's sweet-zone games (RumbleRumble, BigBangBucks, KingCat, FlyingHorse):
// trigger symbols open a zone that the substitutions fill, and FlyingHorse's re-spins behind a wall.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		/// <summary>
		/// Triggers give way to "EMPTY"; a trigger in the middle row fills its reel with the sub
		/// symbol, one above or below fills the reel's middle cell, and two in the middle fill every
		/// reel between them. The placed cells go out as "&lt;game&gt;_subs" {k: {"0": reel, "1": row,
		/// "2": symbol}}. In FlyingHorse's feature a middle trigger on reel 1 or 3 opens a re-spin
		/// round, whose spins see that reel and its neighbours as a wall of wilds.
		/// </summary>
		void SweetZone(GameData game, GameSession session, string[][] window, JObject data, SpinKind kind)
		{
			if (kind == SpinKind.SubFeature)
				for (int reel = session.subTrigger - 1; reel <= session.subTrigger + 1; reel++)
					for (int row = 0; row < window[reel].Length; row++)
						window[reel][row] = game.wallSymbol;

			var triggers = new List<int[]>();
			for (int reel = 0; reel < window.Length; reel++)
				for (int row = 0; row < window[reel].Length; row++)
					if (window[reel][row] == game.trigger)
						triggers.Add(new[] { reel, row });

			var cells = new List<int[]>();
			var middle = triggers.Where(t => t[1] == 1).Select(t => t[0]).ToList();
			if (middle.Count >= 2)
			{
				for (int reel = middle.Min(); reel <= middle.Max(); reel++)
					for (int row = 0; row < window[reel].Length; row++)
						cells.Add(new[] { reel, row });
			}
			else
			{
				foreach (var t in triggers)
				{
					if (t[1] == 1)
						cells.AddRange(Enumerable.Range(0, window[t[0]].Length).Select(row => new[] { t[0], row }));
					else
						cells.Add(new[] { t[0], 1 });
				}
			}

			foreach (var t in triggers)
				window[t[0]][t[1]] = "EMPTY";

			var subs = new JObject();
			foreach (var cell in cells.GroupBy(c => c[0] * 100 + c[1]).Select(g => g.First()))
			{
				window[cell[0]][cell[1]] = game.subSymbol;
				subs[subs.Count.ToString(CultureInfo.InvariantCulture)] = new JObject { ["0"] = cell[0], ["1"] = cell[1], ["2"] = game.subSymbol };
			}
			data[game.subsField] = subs;

			if (kind == SpinKind.Feature && game.wallSymbol != null && session.subFeatureID == null)
			{
				var wallTrigger = middle.FirstOrDefault(reel => reel == 1 || reel == 3);
				if (wallTrigger != 0)
				{
					session.subTrigger = wallTrigger;
					data["sub_trigger"] = wallTrigger;
				}
			}
		}
	}
}
