// The game server stand-in's Sugar Frenzy: a normal spin that shows three of the game's Sugar
// Frenzy symbol wins it, and the reply carries "sugar_frenzy_feature" in place of "feature".
// Its spins (sugar_frenzy_spin.php) play the feature reels with the symbols held where they landed.
// Until it is played the session answers with "unfinished_sugar_frenzy".
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		/// <summary>
		/// Whether the last spin won Sugar Frenzy; if so the cells of its symbols become the
		/// feature's substitutions, {k: {"0": reel, "1": row, "2": symbol}}.
		/// </summary>
		bool SugarFrenzy(GameData game, GameSession session)
		{
			if (game.sugarFrenzySymbol == null || session.window.Sum(reel => reel.Count(symbol => symbol == game.sugarFrenzySymbol)) < 3)
				return false;

			session.sugarFrenzySubs = new JObject();
			session.sugarFrenzyWin = 0f;
			for (int reel = 0; reel < session.window.Length; reel++)
				for (int row = 0; row < session.window[reel].Length; row++)
					if (session.window[reel][row] == game.sugarFrenzySymbol)
						session.sugarFrenzySubs[session.sugarFrenzySubs.Count.ToString(CultureInfo.InvariantCulture)] =
							new JObject { ["0"] = reel, ["1"] = row, ["2"] = game.sugarFrenzySymbol };
			return true;
		}

		/// <summary>
		/// A Sugar Frenzy spin: the substitutions take their cells before the window pays, and go
		/// out as "feature_subs".
		/// </summary>
		void SugarFrenzyRules(GameSession session, string[][] window, JObject data, SpinKind kind)
		{
			if (kind != SpinKind.Feature || session.sugarFrenzySubs == null)
				return;
			foreach (var sub in session.sugarFrenzySubs.PropertyValues())
				window[(int)sub["0"]][(int)sub["1"]] = (string)sub["2"];
			data["feature_subs"] = session.sugarFrenzySubs.DeepClone();
		}
	}
}
