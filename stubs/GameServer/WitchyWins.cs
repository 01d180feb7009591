// The game server stand-in's the WW game (witchy wins): its feature substitutions, bottle bonus and hi-lo gamble.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		/// <summary>The cards of the hi-lo gamble, by rank (twos first, aces last), four suits a rank.</summary>
		static readonly string[] Cards = "23456789TJQKA".SelectMany(rank => "CHDS".Select(suit => rank.ToString() + suit)).ToArray();

		/// <summary>A spin's hi-lo gamble: the dealer's card and the wins so far.</summary>
		class HiLo
		{
			public string spinID, card;
			public int wins;
			public bool finished;
		}

		readonly Dictionary<GameSession, HiLo> hiLo = new Dictionary<GameSession, HiLo>();
		/// <summary>Each session's bottle bonus: the three bottles' multipliers, drawn when its free spins are won.</summary>
		readonly Dictionary<GameSession, int[]> bottles = new Dictionary<GameSession, int[]>();

		/// <summary>The next cards dealt in the hi-lo gamble, in order, instead of draws (a test's or a
		/// tester's call); they share the gamble's queue of set cards.</summary>
		public void SetNextCards(params string[] cards)
		{
			lock (sync)
				foreach (var card in cards)
					nextCards.Enqueue(card);
		}

		string DealCard(string other)
		{
			if (nextCards.Count > 0)
				return nextCards.Dequeue();
			string card;
			do
				card = Cards[Random.Next(Cards.Length)];
			while (card == other);
			return card;
		}

		/// <summary>The WW game is the one whose substitutions go out as "feature_subs".</summary>
		static bool IsWitchyWins(GameData game)
		{
			return game.subsField == "feature_subs";
		}

		/// <summary>
		/// The hi-lo gamble of the session's last spin: the player's card against the dealer's. The
		/// stake is the spin's win, doubled by each win; higher wins it, equal leaves it, lower loses
		/// it; five wins end the gamble. Each round deals the next dealer card.
		/// </summary>
		JObject HandleWitchyWins(string file, Request request, GameData game, Player player, GameSession session)
		{
			HiLo gamble;
			if (!IsWitchyWins(game) || !hiLo.TryGetValue(session, out gamble) || request.Field("spin_id") != gamble.spinID || gamble.spinID != session.lastSpinID)
				return null;

			switch (file)
			{
				case "spin_gamble.php":
				{
					float bet, stake = session.lastWin * (1 << gamble.wins);
					if (gamble.finished || stake <= 0f || !float.TryParse(request.Field("bet"), NumberStyles.Float, CultureInfo.InvariantCulture, out bet) || Math.Abs(bet - stake) > 0.005f)
						return null;
					string card = DealCard(gamble.card);
					int rank = Array.IndexOf(Cards, card) / 4 - Array.IndexOf(Cards, gamble.card) / 4;
					if (rank > 0)
					{
						player.balance += stake;
						gamble.wins++;
					}
					else if (rank < 0)
						player.balance -= stake;
					gamble.finished = rank < 0 || gamble.wins == 5;
					gamble.card = DealCard(card);
					return new JObject { ["res"] = new JObject { ["server_choice"] = card, ["gamble_card"] = gamble.card, ["finished"] = gamble.finished } };
				}
				case "spin_gamble_finish.php":
					gamble.finished = true;
					return new JObject { ["res"] = new JObject() };
			}
			return null;
		}

		/// <summary>What the session's feature spins pay, in times the paytable: the sum of its bottles' multipliers.</summary>
		int FeatureMultiplier(GameSession session)
		{
			int[] multipliers;
			return bottles.TryGetValue(session, out multipliers) ? multipliers.Sum() : 1;
		}

		/// <summary>The bottles' multipliers ("2,1,1") in the feature fields of a reply or of an unfinished feature.</summary>
		void WitchyWinsFeatureFields(GameSession session, JObject feature)
		{
			int[] multipliers;
			if (bottles.TryGetValue(session, out multipliers))
				feature["multipliers"] = string.Join(",", multipliers);
		}

		/// <summary>
		/// A normal spin offers its win to the hi-lo gamble, with the dealer's first card; one that wins
		/// the free spins draws the bottles' multipliers, x1 or x2 each. In the free spins, a wild fills
		/// its reel: the cells it takes go out as "feature_subs".
		/// </summary>
		void WitchyWinsRules(GameData game, GameSession session, string[][] window, JObject data, SpinKind kind)
		{
			if (!IsWitchyWins(game))
				return;

			if (kind == SpinKind.Normal)
			{
				var gamble = hiLo[session] = new HiLo { spinID = session.lastSpinID, card = DealCard(null) };
				data["unfinished_gamble"] = new JObject { ["spin_id"] = gamble.spinID, ["gamble_card"] = gamble.card, ["finished"] = false };
				if (WinsFreeSpins(game, window))
				{
					bottles[session] = new[] { 1 + Random.Next(2), 1 + Random.Next(2), 1 + Random.Next(2) };
					data["feature"] = new JObject();
					WitchyWinsFeatureFields(session, (JObject)data["feature"]);
				}
				return;
			}

			var subs = new JObject();
			for (int reel = 0; reel < window.Length; reel++)
			{
				if (!window[reel].Contains(game.wild))
					continue;
				for (int row = 0; row < window[reel].Length; row++)
				{
					if (window[reel][row] == game.subSymbol)
						continue;
					window[reel][row] = game.subSymbol;
					subs[subs.Count.ToString(CultureInfo.InvariantCulture)] = new JObject { ["0"] = reel, ["1"] = row, ["2"] = game.subSymbol };
				}
			}
			data[game.subsField] = subs;
		}
	}
}
