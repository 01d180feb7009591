// The game server stand-in's the gamble (colour or suit) of every game: its spin and finish paths.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	/// <summary>A spin's win that may be gambled: the spin, the win at stake now and the cards drawn for it.</summary>
	class OpenGamble
	{
		public string spinID;
		public double stake;
		public bool finished;
	}

	public partial class Server
	{
		static readonly string[] Suits = { "H", "D", "C", "S" };

		/// <summary>A gamble ends, its win kept, once the win at stake reaches this.</summary>
		public double GambleLimit = 100000;

		readonly Dictionary<GameSession, OpenGamble> gambles = new Dictionary<GameSession, OpenGamble>();
		readonly Dictionary<GameSession, List<string>> gambleHistory = new Dictionary<GameSession, List<string>>();
		readonly Queue<string> nextCards = new Queue<string>();

		/// <summary>The suit ("H", "D", "C", "S") of the next gamble card, instead of a draw (a test's or a tester's call).</summary>
		public void SetNextCard(string suit)
		{
			lock (sync)
				nextCards.Enqueue(suit);
		}

		/// <summary>
		/// A normal spin's win may be gambled until the next spin: the spin reply (when there is one)
		/// says so in its unfinished_gamble, with the cards drawn so far in this game, newest first.
		/// </summary>
		void OfferGamble(GameSession session, float win, JObject reply)
		{
			gambles.Remove(session);
			if (win <= 0f)
				return;
			gambles[session] = new OpenGamble { spinID = session.lastSpinID, stake = win };
			if (reply == null)
				return;
			var offer = reply["unfinished_gamble"] as JObject ?? new JObject();
			offer["spin_id"] = session.lastSpinID;
			offer["gamble_history"] = History(session);
			offer["finished"] = false;
			reply["unfinished_gamble"] = offer;
		}

		JObject History(GameSession session)
		{
			List<string> cards;
			var result = new JObject();
			if (gambleHistory.TryGetValue(session, out cards))
				for (int i = 0; i < cards.Count; i++)
					result[i.ToString(CultureInfo.InvariantCulture)] = cards[i];
			return result;
		}

		/// <summary>
		/// The SS paths (games/&lt;slug&gt;/spin_gamble.php and spin_gamble_finish.php): a round draws a
		/// card; the colour pays twice the stake, the suit four times, anything else loses it. The win
		/// was paid with the spin, so the balance moves by the difference.
		/// </summary>
		JObject HandleGamble(string file, Request request, GameData game, Player player, GameSession session)
		{
			switch (file)
			{
				case "spin_gamble.php":
				{
					var round = GambleRound(request, player, session);
					return new JObject
					{
						["res"] = new JObject
						{
							["server_choice"] = round.Item1,
							["gamble_card"] = round.Item1,
							["win"] = round.Item2.stake,
							["finished"] = round.Item2.finished,
							["gamble_history"] = History(session)
						}
					};
				}
				case "spin_gamble_finish.php":
					FinishGamble(request, session);
					return new JObject();
			}
			return null;
		}

		/// <summary>The classic paths: g/add_game_spin_gamble.php and g/gamble_finish.php.</summary>
		JObject HandleClassicGamble(Request request, Player player)
		{
			if (request.Path != "g/add_game_spin_gamble.php" && request.Path != "g/gamble_finish.php")
				return null;
			var session = player.Sessions.Values.FirstOrDefault(s => s.id == request.Field("game_session_id"));
			if (session == null)
				return null;
			if (request.Path == "g/gamble_finish.php")
			{
				FinishGamble(request, session);
				return new JObject();
			}
			double bet = gambles.ContainsKey(session) ? gambles[session].stake : 0;
			var round = GambleRound(request, player, session);
			return new JObject
			{
				["gamble"] = new JObject
				{
					["bet"] = bet,
					["win"] = round.Item2.stake,
					["player_choice"] = request.Field("choice"),
					["server_choice"] = round.Item1
				}
			};
		}

		System.Tuple<string, OpenGamble> GambleRound(Request request, Player player, GameSession session)
		{
			OpenGamble gamble;
			if (!gambles.TryGetValue(session, out gamble) || gamble.finished || gamble.spinID != request.Field("spin_id"))
				throw new Refused("No gamble open on this spin");

			string choice = request.Field("choice");
			string card = nextCards.Count > 0 ? nextCards.Dequeue() : Suits[Random.Next(Suits.Length)];
			bool colours = request.Field("type") == "colours";
			bool won = colours ? choice == (card == "H" || card == "D" ? "R" : "B") : choice == card;

			List<string> cards;
			if (!gambleHistory.TryGetValue(session, out cards))
				gambleHistory[session] = cards = new List<string>();
			cards.Insert(0, card);

			if (won)
			{
				double multiplier = colours ? 2 : 4;
				player.balance += gamble.stake * (multiplier - 1);
				gamble.stake *= multiplier;
				gamble.finished = gamble.stake >= GambleLimit;
			}
			else
			{
				player.balance -= gamble.stake;
				gamble.stake = 0;
				gamble.finished = true;
			}
			return System.Tuple.Create(card, gamble);
		}

		void FinishGamble(Request request, GameSession session)
		{
			OpenGamble gamble;
			if (gambles.TryGetValue(session, out gamble) && gamble.spinID == request.Field("spin_id"))
				gambles.Remove(session);
		}
	}
}
