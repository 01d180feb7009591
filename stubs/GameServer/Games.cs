// The game server stand-in's games: each game's reels, paylines, paytable and bet steps from one
// plain data file per game (games/*.json), its game sessions, and the reel strips it serves.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	/// <summary>A game's data file: symbols, reel strips by id, paylines (0-based rows), paytables, bets.</summary>
	public class GameData
	{
		/// <summary>Registry short name to path slug ("king_cat" to "king_cat"; the SAP variant has its own).</summary>
		public Dictionary<string, string> names = new Dictionary<string, string>();
		/// <summary>Registry short name to the game id of the classic paths.</summary>
		public Dictionary<string, int> ids = new Dictionary<string, int>();
		public int rows = 3;
		public int minLevel = 1;
		public string[] symbols = new string[0];
		public string wild, scatter;
		public Dictionary<string, string> reels = new Dictionary<string, string>();
		public string gameReels;
		public string featureReels;
		public string[] paylines = new string[0];
		public Dictionary<string, string> paytable = new Dictionary<string, string>();
		public Dictionary<string, string> featurePaytable = new Dictionary<string, string>();
		/// <summary>Scatter pays (in total bets) and free spins by scatter count, "0,0,2,10,50".</summary>
		public string scatterPays = "";
		public string freeSpins = "";
		public string bets = "1,2,5,10";
		/// <summary>Symbols the client's reelsets hold that no strip shows (overlays, blockers).</summary>
		public string[] extraSymbols = new string[0];
		/// <summary>A game with several feature reelsets: each one's reels.</summary>
		public string[] featureReelSets;
		/// <summary>Sweet zone: the trigger symbol, the reply field of the substitutions and the symbol they place.</summary>
		public string trigger, subsField, subSymbol;
		/// <summary>A re-spin round's wall of wilds: its symbol and the re-spins it gives.</summary>
		public string wallSymbol;
		public int respins = 3;
		/// <summary>Sugar Frenzy: the symbol that wins it, three in view, and the spins it gives.</summary>
		public string sugarFrenzySymbol;
		public int sugarFrenzySpins = 5;
		/// <summary>Whopper games: the reels a wild fills, the cash rose symbol, the reply field of the
		/// roses kept and (MayanGold) of the reels kept wild.</summary>
		public string whopperReels, rose, rosesField, wildsField;
		/// <summary>PacMan: the wild a Pacman's walk turns a blank into (it turns the other symbols into the wild).</summary>
		public string pacmanWild;

		public bool IsWild(string symbol)
		{
			return symbol == wild || (wallSymbol != null && symbol == wallSymbol) || (pacmanWild != null && symbol == pacmanWild);
		}

		[JsonIgnore]
		public string shortName, slug;

		public string[] Strip(string reelID)
		{
			return reels[reelID].Split(',');
		}
	}

	/// <summary>A player's session in one game: where the reels stopped, and a feature under way.</summary>
	public class GameSession
	{
		public string id;
		public string stops;
		public string reelIDs;
		public int spins;
		public int nextSpin = 1;
		public string lastSpinID;
		/// <summary>Classic sessions: the stops the next spin lands on, drawn ahead.</summary>
		public int[] nextStops;
		public string[] featureStops;
		/// <summary>The symbols the last spin showed (its first reelset), after the game's own rules.</summary>
		public string[][] window;
		public string subFeatureID;
		public int subSpinsLeft;
		public int subTrigger;
		public float lastBet;
		public int lastLines = 1;
		public string featureID;
		public int featureSpinsLeft, featureSpinsDone;
		/// <summary>What the last spin paid, all its reelsets together.</summary>
		public float lastWin;
		/// <summary>Set while the feature is a Sugar Frenzy: its substitutions, and what its spins have paid.</summary>
		public JObject sugarFrenzySubs;
		public float sugarFrenzyWin;
	}

	public partial class Server
	{
		readonly Dictionary<string, GameData> games = new Dictionary<string, GameData>();
		readonly Dictionary<string, string> strips = new Dictionary<string, string>();

		void LoadGames(string folder)
		{
			if (!Directory.Exists(folder))
				return;
			foreach (var file in Directory.GetFiles(folder, "*.json"))
			{
				var text = File.ReadAllText(file);
				var template = JsonConvert.DeserializeObject<GameData>(text);
				foreach (var strip in template.reels)
					strips[strip.Key] = strip.Value;
				foreach (var name in template.names)
				{
					var game = JsonConvert.DeserializeObject<GameData>(text);
					game.shortName = name.Key;
					game.slug = name.Value;
					games[name.Value] = game;
				}
			}
		}

		/// <summary>A game by its path slug, or null.</summary>
		public GameData Game(string slug)
		{
			GameData game;
			return games.TryGetValue(slug, out game) ? game : null;
		}

		JObject ReelStrips(string ids)
		{
			var result = new JObject();
			foreach (var id in (ids ?? "").Split(',').Distinct())
			{
				string strip;
				if (strips.TryGetValue(id, out strip))
					result[id] = new JObject { ["Reel_ID"] = id, ["Reel"] = strip };
			}
			return result;
		}

		/// <summary>A game by its classic id, or null.</summary>
		GameData GameByID(string id)
		{
			return games.Values.FirstOrDefault(g => g.ids.ContainsKey(g.shortName) && g.ids[g.shortName].ToString(CultureInfo.InvariantCulture) == id);
		}

		/// <summary>
		/// The classic session: the next spin's stops are drawn ahead and sent, the client pays the
		/// lines itself, and the server pays what those stops win on the lines played.
		/// </summary>
		JObject HandleClassic(Request request, Player player)
		{
			var inv = CultureInfo.InvariantCulture;
			switch (request.Path)
			{
				case "a/add_game_session.php":
				{
					var game = GameByID(request.Field("game_id"));
					if (game == null)
						return null;
					var session = new GameSession { id = Hex(8), reelIDs = game.gameReels };
					session.nextStops = NextStops(game, game.gameReels);
					player.Sessions[game.slug] = session;
					return new JObject
					{
						["res"] = new JObject
						{
							["game_session_id"] = session.id,
							["max_win"] = "0",
							["game_spins"] = "0",
							["reels"] = game.gameReels,
							["betlines"] = game.bets,
							["next_spin"] = new JObject { ["stops"] = string.Join(",", session.nextStops), ["reels"] = game.gameReels }
						}
					};
				}
				case "a/get_game_paytable.php":
				{
					var game = GameByID(request.Field("game_id"));
					return game == null ? null : new JObject { ["paytable"] = JObject.FromObject(game.paytable) };
				}
				case "g/add_game_spin.php":
				{
					var game = games.Values.FirstOrDefault(g => player.Sessions.ContainsKey(g.slug) && player.Sessions[g.slug].id == request.Field("game_session_id"));
					if (game == null)
						return null;
					var session = player.Sessions[game.slug];
					if (request.Field("reel_stops") != string.Join(",", session.nextStops))
						return null;
					// Feature spins carry no bet of their own: they play the last normal spin's.
					if (request.Field("bet") != null)
					{
						session.lastBet = float.Parse(request.Field("bet"), inv);
						session.lastLines = Math.Max(1, Math.Min(game.paylines.Length, int.Parse(request.Field("lines"), inv)));
					}
					float bet = session.lastBet;
					int lines = session.lastLines;
					var outcome = Evaluate(game, Window(game, session.reelIDs, session.nextStops), bet / lines, bet, false, lines);
					if (request.Field("type") == "normal")
					{
						player.balance -= bet;
						Levels.AddPoints(player, (long)Math.Ceiling(bet));
					}
					player.balance += outcome.win;
					player.totalSpins++;
					session.spins++;
					session.stops = string.Join(",", session.nextStops);
					session.lastSpinID = session.id + "-" + session.nextSpin++;
					if (request.Field("type") == "normal")
						OfferGamble(session, outcome.win, null);
					session.nextStops = NextStops(game, session.reelIDs);
					return new JObject
					{
						["spin"] = new JObject
						{
							["spin_id"] = session.lastSpinID,
							["next_spin"] = new JObject { ["stops"] = string.Join(",", session.nextStops), ["reels"] = session.reelIDs }
						}
					};
				}
			}
			return null;
		}

		/// <summary>"games/&lt;slug&gt;/&lt;file&gt;": the game's own paths.</summary>
		JObject HandleGame(Request request, Player player)
		{
			var parts = request.Path.Split('/');
			if (parts.Length != 3)
				return null;
			var game = Game(parts[1]);
			if (game == null)
				return null;

			switch (parts[2])
			{
				case "game_session.php":
					return new JObject { ["res"] = StartSession(game, player) };
				case "paytable.php":
					return new JObject
					{
						["paytable"] = new JObject
						{
							["game_paytable"] = JObject.FromObject(game.paytable),
							["feature_paytable"] = JObject.FromObject(game.featurePaytable.Count > 0 ? game.featurePaytable : game.paytable)
						}
					};
			}
			return HandleSpin(parts[2], request, game, player);
		}

		GameSession SessionOf(GameData game, Player player)
		{
			GameSession session;
			player.Sessions.TryGetValue(game.slug, out session);
			return session;
		}

		JObject StartSession(GameData game, Player player)
		{
			var session = SessionOf(game, player);
			if (session == null)
			{
				session = new GameSession
				{
					reelIDs = game.gameReels,
					stops = string.Join(",", game.gameReels.Split(',').Select(id => Random.Next(strips[id].Split(',').Length)))
				};
				player.Sessions[game.slug] = session;
			}
			session.id = Hex(8);

			var paylines = new JObject();
			for (int i = 0; i < game.paylines.Length; i++)
				paylines[i.ToString(CultureInfo.InvariantCulture)] = new JObject { ["value"] = game.paylines[i] };

			var res = new JObject
			{
				["game_session_id"] = session.id,
				["max_win"] = "0",
				["game_spins"] = session.spins.ToString(CultureInfo.InvariantCulture),
				["spin_id"] = session.lastSpinID,
				["stop_stops"] = session.stops,
				["stop_reels"] = session.reelIDs,
				["valid_line_bets"] = game.bets,
				["paylines"] = paylines
			};

			if (session.featureID != null)
			{
				var unfinished = new JObject
				{
					["feature_id"] = session.featureID,
					["spins_left"] = session.featureSpinsLeft.ToString(CultureInfo.InvariantCulture),
					["spins_done"] = session.featureSpinsDone.ToString(CultureInfo.InvariantCulture)
				};
				// Where the feature's reels stopped: one entry per reelset for a game with several.
				if (session.featureStops != null && game.featureReelSets != null)
				{
					unfinished["start_reels"] = new JObject(game.featureReelSets.Select((ids, i) => new JProperty(i.ToString(CultureInfo.InvariantCulture), ids)));
					unfinished["start_stops"] = new JObject(session.featureStops.Select((stops, i) => new JProperty(i.ToString(CultureInfo.InvariantCulture), stops)));
				}
				PacManFeatureFields(session, unfinished);
				WitchyWinsFeatureFields(session, unfinished);
				if (session.sugarFrenzySubs != null)
					unfinished["subs"] = session.sugarFrenzySubs;
				res[session.sugarFrenzySubs != null ? "unfinished_sugar_frenzy" : "unfinished_feature"] = unfinished;
			}
			return res;
		}

		JObject HandleSpin(string file, Request request, GameData game, Player player)
		{
			var session = SessionOf(game, player);
			if (session == null || request.Field("game_session_id") != session.id)
				return null;

			switch (file)
			{
				case "spin.php":
					return new JObject { ["res"] = Spin(game, player, session, request, SpinKind.Normal) };
				case "feature_spin.php":
				case "sugar_frenzy_spin.php":
					if (session.featureID == null || request.Field("feature_id") != session.featureID || (file == "sugar_frenzy_spin.php") != (session.sugarFrenzySubs != null))
						return null;
					return new JObject { ["res"] = Spin(game, player, session, request, SpinKind.Feature) };
				case "sub_feature_spin.php":
					if (session.subFeatureID == null || request.Field("feature_id") != session.subFeatureID)
						return null;
					return new JObject { ["res"] = Spin(game, player, session, request, SpinKind.SubFeature) };
				case "get_awards.php":
					return new JObject { ["res"] = AwardsOf(game, player) };
			}
			return HandleWitchyWins(file, request, game, player, session) ?? HandlePacMan(file, request, game, player, session)
				?? HandleGamble(file, request, game, player, session);
		}

		enum SpinKind { Normal, Feature, SubFeature }

		/// <summary>
		/// A spin: stops drawn (or the ones set for it), the window evaluated against the paylines and
		/// the paytable, the bet taken (not in feature spins) and the win added, free spins awarded by
		/// scatters. A game with feature reelsets answers its feature spins with one entry per
		/// reelset, keyed by index.
		/// </summary>
		JObject Spin(GameData game, Player player, GameSession session, Request request, SpinKind kind)
		{
			bool feature = kind != SpinKind.Normal;
			float lineBet = float.Parse(request.Field("line_bet") ?? "1", CultureInfo.InvariantCulture);
			float totalBet = lineBet * game.paylines.Length;
			var reelSets = feature && game.featureReelSets != null ? game.featureReelSets : new[] { feature ? game.featureReels : game.gameReels };

			if (!feature)
			{
				session.lastBet = totalBet;
				player.balance -= totalBet;
				Levels.AddPoints(player, (long)Math.Ceiling(totalBet));
			}
			player.totalSpins++;
			session.spins++;
			session.lastSpinID = session.id + "-" + session.nextSpin++;
			session.lastWin = 0f;

			var entries = new List<JObject>();
			int freeSpins = 0;
			bool subTriggered = false;
			for (int index = 0; index < reelSets.Length; index++)
			{
				var stops = NextStops(game, reelSets[index], index);
				var window = Window(game, reelSets[index], stops);
				var data = new JObject();
				ApplyFamilyRules(game, session, window, data, kind);
				int multiplier = feature ? FeatureMultiplier(session) : 1;
				var outcome = Evaluate(game, window, lineBet * multiplier, totalBet * multiplier, feature);
				player.balance += outcome.win;
				session.lastWin += outcome.win;
				freeSpins += outcome.freeSpins;
				subTriggered |= data["sub_trigger"] != null;
				data.Remove("sub_trigger");

				data["spin_id"] = session.lastSpinID;
				data["stop_stops"] = string.Join(",", stops);
				data["stop_reels"] = reelSets[index];
				data["valid_line_bets"] = game.bets;
				data["paytable_win"] = outcome.win;
				data["matches"] = outcome.matches;
				entries.Add(data);

				if (index == 0)
				{
					session.window = window;
					session.stops = data["stop_stops"].ToString();
					session.reelIDs = reelSets[index];
				}
			}
			session.featureStops = entries.Select(e => e["stop_stops"].ToString()).ToArray();
			if (!feature)
				OfferGamble(session, session.lastWin, entries[0]);

			if (kind == SpinKind.SubFeature)
				session.subSpinsLeft = Math.Max(0, session.subSpinsLeft - 1);
			else if (feature)
			{
				session.featureSpinsLeft = Math.Max(0, session.featureSpinsLeft - 1) + freeSpins;
				session.featureSpinsDone++;
				session.sugarFrenzyWin += session.lastWin;
			}
			else if (SugarFrenzy(game, session) || freeSpins > 0)
			{
				session.featureID = Hex(6);
				session.featureSpinsLeft = session.sugarFrenzySubs != null ? game.sugarFrenzySpins : freeSpins;
				session.featureSpinsDone = 0;
			}
			if (subTriggered && session.subFeatureID == null)
			{
				session.subFeatureID = Hex(6);
				session.subSpinsLeft = game.respins;
			}

			foreach (var data in entries)
			{
				if (session.featureID != null)
				{
					// A family's own feature fields (set by its rules) stay beside these.
					string field = session.sugarFrenzySubs != null ? "sugar_frenzy_feature" : "feature";
					var fields = data[field] as JObject ?? new JObject();
					fields["feature_id"] = session.featureID;
					fields["spins_left"] = session.featureSpinsLeft.ToString(CultureInfo.InvariantCulture);
					fields["spins_done"] = session.featureSpinsDone.ToString(CultureInfo.InvariantCulture);
					data[field] = fields;
					if (feature && session.sugarFrenzySubs != null)
						data["feature_win_counter"] = session.sugarFrenzyWin;
				}
				if (session.subFeatureID != null)
					data["sub_feature"] = new JObject
					{
						["feature_id"] = session.subFeatureID,
						["completed"] = session.subSpinsLeft == 0,
						["triggers"] = new JObject { ["0"] = session.subTrigger == 1 },
						["spins_left"] = session.subSpinsLeft.ToString(CultureInfo.InvariantCulture)
					};
			}

			if (session.subFeatureID != null && session.subSpinsLeft == 0)
				session.subFeatureID = null;
			if (session.featureID != null && session.featureSpinsLeft == 0 && session.subFeatureID == null)
			{
				session.featureID = null;
				session.sugarFrenzySubs = null;
			}

			if (entries.Count == 1 && (!feature || game.featureReelSets == null))
				return entries[0];
			var set = new JObject();
			for (int index = 0; index < entries.Count; index++)
				set[index.ToString(CultureInfo.InvariantCulture)] = entries[index];
			return set;
		}

		readonly Dictionary<string, int[]> nextStops = new Dictionary<string, int[]>();

		/// <summary>The stops of a game's next spin, instead of a draw (a test's or a tester's call);
		/// reelset is the index of a feature reelset when the game has several.</summary>
		public void SetNextStops(string slug, int[] stops, int reelset = 0)
		{
			lock (sync)
			{
				nextStops[slug + "#" + reelset] = stops;
				SetOutcomeHasNoPacmans(slug, stops.Length);
			}
		}

		/// <summary>Stops that show the given symbols on one row, a reel each, of the given reels
		/// (a game's gameReels or a featureReelSets entry); the other rows hold no scatter, wild, trigger
		/// or Sugar Frenzy symbol.</summary>
		public int[] StopsShowing(string slug, string reelIDs, int row, params string[] symbols)
		{
			var game = Game(slug);
			var ids = reelIDs.Split(',');
			var special = new[] { game.scatter, game.wild, game.trigger, game.sugarFrenzySymbol };
			var result = new int[ids.Length];
			for (int reel = 0; reel < ids.Length; reel++)
			{
				var strip = game.Strip(ids[reel]);
				result[reel] = Enumerable.Range(0, strip.Length).First(i => strip[(i + row) % strip.Length] == symbols[reel]
					&& Enumerable.Range(0, game.rows).All(r => r == row || !special.Contains(strip[(i + r) % strip.Length])));
			}
			return result;
		}

		/// <summary>The same, on the game's normal reels.</summary>
		public int[] StopsShowing(string slug, int row, bool feature, params string[] symbols)
		{
			var game = Game(slug);
			return StopsShowing(slug, feature ? game.featureReels : game.gameReels, row, symbols);
		}

		int[] NextStops(GameData game, string reelIDs, int reelset = 0)
		{
			int[] stops;
			string key = game.slug + "#" + reelset;
			if (nextStops.TryGetValue(key, out stops))
			{
				nextStops.Remove(key);
				return stops;
			}
			return reelIDs.Split(',').Select(id => Random.Next(strips[id].Split(',').Length)).ToArray();
		}

		/// <summary>The symbols in view: row r of reel i is the strip's symbol at (stop + r).</summary>
		public static string[][] Window(GameData game, string reelIDs, int[] stops)
		{
			var ids = reelIDs.Split(',');
			var window = new string[ids.Length][];
			for (int reel = 0; reel < ids.Length; reel++)
			{
				var strip = game.Strip(ids[reel]);
				window[reel] = Enumerable.Range(0, game.rows).Select(r => strip[(stops[reel] + r) % strip.Length]).ToArray();
			}
			return window;
		}

		class Outcome
		{
			public float win;
			public int freeSpins;
			public JObject matches;
		}

		/// <summary>
		/// Line wins left to right (a wild stands for the first other symbol of the line), each paid
		/// paytable[symbol][count-1] times the line bet; scatters anywhere, paid in total bets, award
		/// free spins.
		/// </summary>
		Outcome Evaluate(GameData game, string[][] window, float lineBet, float totalBet, bool feature, int lineCount = int.MaxValue)
		{
			var paytable = feature && game.featurePaytable.Count > 0 ? game.featurePaytable : game.paytable;
			var outcome = new Outcome { matches = new JObject() };
			var lines = new JObject();
			var inv = CultureInfo.InvariantCulture;

			for (int l = 0; l < Math.Min(lineCount, game.paylines.Length); l++)
			{
				var rows = game.paylines[l].Split(',').Select(int.Parse).ToArray();
				var symbols = rows.Select((row, reel) => window[reel][row]).ToArray();
				string target = symbols.FirstOrDefault(x => !game.IsWild(x)) ?? game.wild;
				if (target == game.scatter)
					continue;
				int count = 0;
				while (count < symbols.Length && (symbols[count] == target || game.IsWild(symbols[count])))
					count++;

				string pays;
				if (!paytable.TryGetValue(target, out pays))
					continue;
				var table = pays.Split(',');
				float pay = count <= table.Length ? float.Parse(table[count - 1], inv) * lineBet : 0f;
				if (pay <= 0f)
					continue;

				outcome.win += pay;
				lines["pl_" + (l + 1)] = new JObject
				{
					["symbols"] = string.Join(",", symbols),
					["symbols_location"] = string.Join(",", rows.Select((row, reel) => reel + ":" + row)),
					["matches"] = new JObject
					{
						[count + "-" + target] = new JObject
						{
							["match_mask"] = string.Join(",", Enumerable.Range(0, symbols.Length).Select(i => i < count ? "1" : "0")),
							["coins"] = pay.ToString(inv)
						}
					}
				};
			}

			var scatters = new JObject();
			var places = new List<string>();
			for (int reel = 0; reel < window.Length; reel++)
				for (int row = 0; row < window[reel].Length; row++)
					if (window[reel][row] == game.scatter)
						places.Add(reel + ":" + row);

			if (places.Count > 0 && game.scatter != null)
			{
				float pay = Table(game.scatterPays, places.Count) * totalBet;
				int spins = (int)Table(game.freeSpins, places.Count);
				if (pay > 0f || spins > 0)
				{
					outcome.win += pay;
					outcome.freeSpins = spins;
					scatters[game.scatter] = new JObject
					{
						["symbols"] = string.Join(",", places.Select(p => game.scatter)),
						["symbols_location"] = string.Join(",", places),
						["matches"] = new JObject
						{
							[places.Count + "-" + game.scatter] = new JObject
							{
								["match_mask"] = string.Join(",", places.Select(p => "1")),
								["coins"] = pay.ToString(inv),
								["extra_spins"] = (feature ? spins : 0).ToString(inv)
							}
						}
					};
				}
			}

			outcome.matches["paylines"] = lines;
			outcome.matches["scatters"] = scatters;
			return outcome;
		}

		/// <summary>Each game family's own rules: they change the window before it pays and add their fields.</summary>
		void ApplyFamilyRules(GameData game, GameSession session, string[][] window, JObject data, SpinKind kind)
		{
			if (game.trigger != null)
				SweetZone(game, session, window, data, kind);
			WhopperRules(game, session, window, data, kind);
			PacManRules(game, session, window, data, kind);
			WitchyWinsRules(game, session, window, data, kind);
			SugarFrenzyRules(session, window, data, kind);
		}

		static float Table(string values, int count)
		{
			var table = (values ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			return count >= 1 && count <= table.Length ? float.Parse(table[count - 1], CultureInfo.InvariantCulture) : 0f;
		}

		/// <summary>True when the window shows enough scatters to win the game's free spins.</summary>
		static bool WinsFreeSpins(GameData game, string[][] window)
		{
			return Table(game.freeSpins, window.Sum(r => r.Count(s => s == game.scatter))) > 0;
		}
	}
}
