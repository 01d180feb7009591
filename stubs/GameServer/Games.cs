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
		public string featureID;
		public int featureSpinsLeft;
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
				res["unfinished_feature"] = new JObject
				{
					["feature_id"] = session.featureID,
					["spins_left"] = session.featureSpinsLeft.ToString(CultureInfo.InvariantCulture)
				};
			return res;
		}

		JObject HandleSpin(string file, Request request, GameData game, Player player)
		{
			return null;
		}
	}
}
