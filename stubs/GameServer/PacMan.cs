// The game server stand-in's PacMan: its Pacman walks and the maze bonus.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	/// <summary>
	/// A maze bonus, drawn when the free spins are won: its prize (in total bets of the winning spin),
	/// the extra spins of its fruit, its jackpot tier ("NONE" for none), and what collect.php has
	/// paid of it.
	/// </summary>
	class PacManBonus
	{
		public int prize, extraspins, spinsDone;
		public string jackpot = "NONE";
		public double bet;
		public bool prizePaid, jackpotPaid;
	}

	public partial class Server
	{
		/// <summary>The maze's jackpot tiers; each pays the game's jackpot, as announced in the replies' meta.</summary>
		static readonly string[] PacManJackpots = { "MINI", "MINOR", "MAJOR", "GRAND" };

		readonly Dictionary<GameSession, PacManBonus> bonuses = new Dictionary<GameSession, PacManBonus>();
		bool[] nextPacmans;
		PacManBonus nextBonus;

		/// <summary>The reels that the next PacMan spin tops with a Pacman, instead of a draw (a test's or a tester's call).</summary>
		public void SetNextPacmans(params bool[] reels)
		{
			lock (sync)
				nextPacmans = reels;
		}

		/// <summary>A PacMan spin whose stops are set has no Pacmans unless they are set too.</summary>
		void SetOutcomeHasNoPacmans(string slug, int reels)
		{
			var game = Game(slug);
			if (game != null && game.pacmanWild != null && nextPacmans == null)
				nextPacmans = new bool[reels];
		}

		/// <summary>The next maze bonus won, instead of a draw (a test's or a tester's call).</summary>
		public void SetNextBonus(int prize, int extraspins, string jackpot = "NONE")
		{
			lock (sync)
				nextBonus = new PacManBonus { prize = prize, extraspins = extraspins, jackpot = jackpot };
		}

		/// <summary>collect.php: the bonus's prize (and its fruit's extra spins) or its jackpot, each paid once.</summary>
		JObject HandlePacMan(string file, Request request, GameData game, Player player, GameSession session)
		{
			PacManBonus bonus;
			if (file != "collect.php" || request.Field("feature_id") != session.featureID || !bonuses.TryGetValue(session, out bonus))
				return null;

			if (request.Field("type") == "prize" && !bonus.prizePaid)
			{
				bonus.prizePaid = true;
				player.balance += bonus.prize * bonus.bet;
				session.featureSpinsLeft += bonus.extraspins;
			}
			else if (request.Field("type") == "jackpot" && PacManJackpots.Contains(bonus.jackpot) && !bonus.jackpotPaid)
			{
				bonus.jackpotPaid = true;
				player.balance += JackpotOf(game.shortName);
				// Won, the jackpot starts again.
				Jackpots.Remove(game.shortName);
			}
			return new JObject();
		}

		/// <summary>
		/// PacMan's spin: each reel's top shows a Pacman or a ghost ("pacman_spin"); a Pacman walks
		/// down its reel, turning a blank into the Pacman wild and every other symbol into the wild.
		/// Free spins won open the maze bonus, drawn here and sent in the feature fields.
		/// </summary>
		void PacManRules(GameData game, GameSession session, string[][] window, JObject data, SpinKind kind)
		{
			if (game.pacmanWild == null)
				return;

			var pacmans = nextPacmans ?? window.Select(reel => Random.Next(8) == 0).ToArray();
			nextPacmans = null;
			for (int reel = 0; reel < window.Length; reel++)
				if (pacmans[reel])
					for (int row = 0; row < window[reel].Length; row++)
						window[reel][row] = window[reel][row] == game.symbols[1] ? game.symbols[13] : game.symbols[0];
			data["pacman_spin"] = string.Join(",", pacmans.Select(p => p ? "PACMAN" : "GHOST"));

			PacManBonus bonus;
			if (kind == SpinKind.Feature && bonuses.TryGetValue(session, out bonus))
				bonus.spinsDone++;
			else if (kind == SpinKind.Normal && WinsFreeSpins(game, window))
			{
				bonus = nextBonus ?? new PacManBonus
				{
					prize = new[] { 5, 10, 20 }[Random.Next(3)],
					extraspins = Random.Next(2) * 5,
					jackpot = Random.Next(10) == 0 ? PacManJackpots[Random.Next(PacManJackpots.Length)] : "NONE"
				};
				nextBonus = null;
				bonus.bet = session.lastBet;
				bonuses[session] = bonus;
			}
			else
				return;
			data["feature"] = new JObject();
			PacManFeatureFields(session, (JObject)data["feature"]);
		}

		/// <summary>The maze bonus's fields of a feature reply or of an unfinished feature, all strings.</summary>
		void PacManFeatureFields(GameSession session, JObject feature)
		{
			PacManBonus bonus;
			if (!bonuses.TryGetValue(session, out bonus))
				return;
			var inv = CultureInfo.InvariantCulture;
			feature["spins_done"] = bonus.spinsDone.ToString(inv);
			feature["jackpot"] = bonus.jackpot;
			feature["extraspins"] = bonus.extraspins.ToString(inv);
			feature["prize"] = bonus.prize.ToString(inv);
			feature["idx"] = "0";
		}
	}
}
