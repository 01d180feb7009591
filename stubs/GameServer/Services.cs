// The game server stand-in's player services: awards, bonuses, and what the reply meta announces
// (messages, events, jackpots, flags).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		/// <summary>What the services keep of a player: messages and events not yet read, awards claimed, bonus clocks.</summary>
		class ServiceState
		{
			public int announcedLevel;
			public string lastPath, game;
			public long systemRead = -1;
			public readonly Dictionary<long, JObject> messages = new Dictionary<long, JObject>();
			public readonly Dictionary<long, Tuple<string, JObject>> events = new Dictionary<long, Tuple<string, JObject>>();
			public readonly HashSet<string> awardsClaimed = new HashSet<string>();
			public DateTime bonusSince = DateTime.UtcNow, dailySince = DateTime.UtcNow;
			public int days;
			public bool miniReady, optedIn;
		}

		readonly Dictionary<Player, ServiceState> services = new Dictionary<Player, ServiceState>();
		readonly Dictionary<long, JObject> systemMessages = new Dictionary<long, JObject>();
		long lastStamp;

		/// <summary>A spin that leaves the balance under this sends the low coins flag.</summary>
		public double LowCoinsLimit = 100;

		/// <summary>The games' jackpots by registry short name, and the platinum jackpot.</summary>
		public readonly Dictionary<string, double> Jackpots = new Dictionary<string, double>();
		public double PlatinumJackpot = 1000000;

		/// <summary>The 24/7 bonus: coins it gathers an hour, up to its max.</summary>
		public double BonusPerHour = 100, BonusMax = 1000;

		ServiceState StateOf(Player player)
		{
			ServiceState state;
			if (!services.TryGetValue(player, out state))
				services[player] = state = new ServiceState { announcedLevel = player.level };
			return state;
		}

		/// <summary>A unique server time in microseconds: the id of a message or an event.</summary>
		long Stamp()
		{
			lastStamp = Math.Max(lastStamp + 1, (DateTime.UtcNow - new DateTime(1970, 1, 1)).Ticks / 10);
			return lastStamp;
		}

		/// <summary>A player (or, with system, every player) gets a message with this subject.</summary>
		public void SendMessage(Player player, string subject, string text, bool system = false, float delay = 0)
		{
			lock (sync)
			{
				long id = Stamp();
				var message = new JObject
				{
					["Created_Time"] = id,
					["Expiry_Time"] = id + 86400000000L,
					["Subject"] = subject,
					["Priority"] = 0,
					["Message"] = text,
					["Delay"] = delay
				};
				(system ? systemMessages : StateOf(player).messages)[id] = message;
			}
		}

		/// <summary>A game event of the given kind for the player in a game (by registry short name).</summary>
		public void QueueEvent(Player player, string shortName, string kind, string data)
		{
			lock (sync)
			{
				long id = Stamp();
				StateOf(player).events[id] = Tuple.Create(shortName, new JObject
				{
					["created_time"] = id,
					["priority"] = 0,
					["event"] = kind,
					["data"] = data
				});
			}
		}

		/// <summary>The player wins one of a game's awards: an "award" event; its coins come with the claim.</summary>
		public void GrantAward(Player player, string slug, string awardID)
		{
			lock (sync)
			{
				var award = AwardsOf(Game(slug), player)[awardID];
				var data = new JObject { ["type"] = "award", ["name"] = award["name"], ["game_name"] = Game(slug).shortName, ["coins"] = award["coins"] };
				QueueEvent(player, Game(slug).shortName, "award", data.ToString(Newtonsoft.Json.Formatting.None));
			}
		}

		/// <summary>The player wins a game's jackpot: it is paid and starts again, with a "jackpot" event.</summary>
		public void WinJackpot(Player player, string slug)
		{
			string shortName = Game(slug).shortName;
			double coins;
			lock (sync)
			{
				coins = JackpotOf(shortName);
				player.balance += coins;
				Jackpots[shortName] = 50000;
			}
			QueueEvent(player, shortName, "jackpot", "You won the jackpot: " + coins.ToString("N0", CultureInfo.InvariantCulture) + " coins!");
		}

		/// <summary>The player wins a mystery jackpot (or a small jackpot): paid, with its message.</summary>
		public void WinMysteryJackpot(Player player, double coins, bool small = false)
		{
			lock (sync)
				player.balance += coins;
			SendMessage(player, small ? "jackpot_small" : "mystery_jackpot", "You won " + coins.ToString("N0", CultureInfo.InvariantCulture) + " coins!");
		}

		/// <summary>Adds level points, as spins do.</summary>
		public void AddPoints(Player player, long points)
		{
			lock (sync)
				Levels.AddPoints(player, points);
		}

		/// <summary>The 24/7 bonus has gathered its max.</summary>
		public void FillPlayerBonus(Player player)
		{
			lock (sync)
				StateOf(player).bonusSince = DateTime.UtcNow.AddHours(-BonusMax / BonusPerHour);
		}

		/// <summary>A day has passed since the last daily bonus.</summary>
		public void SetDailyBonusReady(Player player)
		{
			lock (sync)
				StateOf(player).dailySince = DateTime.UtcNow.AddDays(-1);
		}

		public void SetMiniBonusReady(Player player)
		{
			lock (sync)
				StateOf(player).miniReady = true;
		}

		double JackpotOf(string shortName)
		{
			double value;
			return Jackpots.TryGetValue(shortName, out value) ? value : 50000;
		}

		/// <summary>A game's awards, one for five of each symbol that pays on a line; won once claimed.</summary>
		JObject AwardsOf(GameData game, Player player)
		{
			var awards = new JObject();
			var state = StateOf(player);
			foreach (var pays in game.paytable)
			{
				var table = pays.Value.Split(',');
				if (pays.Key == game.scatter || pays.Key == game.wild || table.Length < 5)
					continue;
				string id = "five-" + pays.Key;
				awards[id] = new JObject
				{
					["id"] = id,
					["name"] = "Five " + pays.Key,
					["description"] = "Five " + pays.Key + " on a line",
					["coins"] = 10 * float.Parse(table[4], CultureInfo.InvariantCulture),
					["stars"] = 1,
					["won"] = state.awardsClaimed.Contains(game.slug + "/" + id)
				};
			}
			return awards;
		}

		/// <summary>The ids the client has read or processed, sent with any request, and the path asked for.</summary>
		void Acknowledge(Request request, Player player)
		{
			var state = StateOf(player);
			state.lastPath = request.Path;
			if (request.Path.StartsWith("games/"))
				state.game = request.Path.Split('/')[1];
			else if (request.Path == "a/add_game_session.php" && GameByID(request.Field("game_id")) != null)
				state.game = GameByID(request.Field("game_id")).slug;
			foreach (var id in Ids(request.Field("player_messages_read")))
				state.messages.Remove(id);
			foreach (var id in Ids(request.Field("game_events_processed")))
				state.events.Remove(id);
			var system = Ids(request.Field("system_message_read"));
			if (system.Length > 0)
				state.systemRead = Math.Max(state.systemRead, system.Max());
		}

		static long[] Ids(string list)
		{
			return (list ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(id => long.Parse(id, CultureInfo.InvariantCulture)).ToArray();
		}

		JObject HandleServices(Request request, Player player)
		{
			var state = StateOf(player);
			switch (request.Path)
			{
				case "a/my_game_awards.php":
				{
					var game = GameByID(request.Field("game_id"));
					return game == null ? null : new JObject { ["awards"] = AwardsOf(game, player) };
				}
				case "a/claim_game_award.php":
				{
					// An award of the game the player last opened; paid once.
					var game = state.game == null ? null : Game(state.game);
					var award = game == null ? null : AwardsOf(game, player)[request.Field("award_id") ?? ""];
					double coins = 0;
					if (award != null && state.awardsClaimed.Add(game.slug + "/" + request.Field("award_id")))
						coins = (double)award["coins"];
					player.balance += coins;
					return new JObject { ["claim"] = new JObject { ["id"] = request.Field("award_id"), ["coins"] = coins } };
				}
				case "a/claim_player_bonus.php":
					player.balance += PlayerBonus(state);
					state.bonusSince = DateTime.UtcNow;
					return new JObject();
				case "a/claim_daily_bonus.php":
				case "a/claim_player_incremental_bonus.php":
				{
					// Day n pays 1000 n coins, times n when claimed as the incremental bonus.
					bool ready = DailyReady(state);
					int outcome = ready ? 1000 * (state.days + 1) : 0;
					int multiplier = request.Path == "a/claim_daily_bonus.php" ? 1 : state.days + 1;
					player.balance += outcome * multiplier;
					if (ready)
					{
						state.days++;
						state.dailySince = DateTime.UtcNow;
					}
					// The daily bonus reply has no data; the incremental bonus reply has its outcome.
					if (request.Path == "a/claim_daily_bonus.php")
						return new JObject();
					return new JObject { ["bonus"] = new JObject { ["multiplier"] = multiplier, ["outcome"] = outcome, ["total"] = outcome * multiplier } };
				}
				case "a/claim_mini_bonus.php":
				{
					int outcome = 0;
					if (state.miniReady && request.Field("game") == "wheel")
						lock (Random)
							outcome = new[] { 100, 200, 500, 1000 }[Random.Next(4)];
					player.balance += outcome * 2;
					state.miniReady = false;
					return new JObject { ["res"] = new JObject { ["multiplier"] = 2, ["outcome"] = outcome, ["total"] = outcome * 2 } };
				}
				case "a/email_opt_in.php":
					if (!state.optedIn)
						player.balance += 1000;
					state.optedIn = true;
					return new JObject();
			}
			return null;
		}

		double PlayerBonus(ServiceState state)
		{
			return Math.Min(BonusMax, Math.Floor(BonusPerHour * (DateTime.UtcNow - state.bonusSince).TotalHours));
		}

		static bool DailyReady(ServiceState state)
		{
			return DateTime.UtcNow - state.dailySince >= TimeSpan.FromDays(1);
		}

		void AddServiceMeta(JObject meta, Player player)
		{
			var state = StateOf(player);
			if (player.level > state.announcedLevel)
			{
				state.announcedLevel = player.level;
				long id = Stamp();
				state.messages[id] = new JObject { ["Created_Time"] = id, ["Expiry_Time"] = 0, ["Subject"] = "level_up", ["Priority"] = 1, ["Message"] = "You reached " + Levels.Name(player.level) + "!", ["Delay"] = 0 };
			}

			double bonus = PlayerBonus(state);
			meta["player_bonus"] = new JObject { ["ready"] = bonus >= BonusMax, ["balance"] = bonus, ["max"] = BonusMax, ["per_hour"] = BonusPerHour };
			var coins = new JObject();
			var multipliers = new JObject();
			for (int day = 1; day <= 5; day++)
			{
				coins[day.ToString(CultureInfo.InvariantCulture)] = (1000 * day).ToString(CultureInfo.InvariantCulture);
				multipliers[day.ToString(CultureInfo.InvariantCulture)] = day.ToString(CultureInfo.InvariantCulture);
			}
			meta["player_loyalty_bonus"] = new JObject
			{
				["ready"] = DailyReady(state),
				["ready_time"] = (state.dailySince.AddDays(1) - new DateTime(1970, 1, 1)).Ticks / 10,
				["multiplier"] = (state.days + 1).ToString(CultureInfo.InvariantCulture),
				["days_consecutive"] = state.days,
				["coins"] = coins,
				["multipliers"] = multipliers
			};
			meta["mini_bonus"] = new JObject { ["ready"] = state.miniReady, ["ready_time"] = 0, ["multiplier"] = 2, ["games"] = new JObject { ["wheel"] = true } };
			meta["jackpot_zone"] = new JObject { ["balance"] = 0, ["time_left"] = 0 };
			meta["info"]["Facebook_Email_Opt_In"] = state.optedIn ? "1" : "0";
			meta["info"]["Facebook_Email_Opt_In_Bonus"] = "1000";

			meta["player_messages"] = new JObject(state.messages.Select(m => new JProperty(m.Key.ToString(CultureInfo.InvariantCulture), m.Value)));
			meta["system_messages"] = new JObject(systemMessages.Where(m => m.Key > state.systemRead).Select(m => new JProperty(m.Key.ToString(CultureInfo.InvariantCulture), m.Value)));
			var events = new JObject();
			foreach (var e in state.events)
			{
				if (events[e.Value.Item1] == null)
					events[e.Value.Item1] = new JObject();
				events[e.Value.Item1][e.Key.ToString(CultureInfo.InvariantCulture)] = e.Value.Item2;
			}
			meta["game_events"] = events;

			var jackpots = new JObject();
			foreach (var game in games.Values.Where(g => g.shortName != null))
				// A string, as the PacMan maze reads it.
				jackpots[game.shortName] = new JObject { ["balance"] = JackpotOf(game.shortName).ToString(CultureInfo.InvariantCulture) };
			meta["game_jackpots"] = jackpots;
			meta["platinum_jackpot"] = new JObject { ["balance"] = PlatinumJackpot };

			if (state.lastPath != null && state.lastPath.EndsWith("spin.php") && player.balance < LowCoinsLimit)
				meta["flags"] = new JObject { ["show_low_coins_popup"] = true };
			// The reply's clock is not behind anything it announces, which is due at once.
			meta["time"] = Math.Max(lastStamp, (long)meta["time"]);
		}
	}
}
