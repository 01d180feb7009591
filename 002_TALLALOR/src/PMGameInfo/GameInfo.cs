/*
 * Keeps one table of every known game, keyed by a short snake_case name, and answers lookups over
 * it. Each entry carries a numeric index, a name, a display title and three delegates: one to
 * start a session, one to resolve server URLs and one to handle the paytable. Lookups by index or
 * name scan the table linearly and return the first match. URL and paytable lookups go straight
 * through the short-name key. Some lookups chain conversions; for example, GetGameID turns a name
 * into a short name and then reads that entry's index.
 */
using System.Collections.Generic;

namespace PMGameInfo {
	public static class GameInfo {
		#region Definitions
		/// <summary>
		/// Indexes are unique across entries but are not in declaration order: pacman is 15, while
		/// the wild fire riches entries are 16 and 17. Entries therefore have to be found by
		/// GameIndex, not by position. Each _sap entry pairs with its base game and takes its URLs
		/// from the matching _SAP network class. Most entries start sessions with
		/// BaseGameNetwork.StartGameSessionSS, but the two flying horse entries and pacman use
		/// their own game network's method. Every entry shares FeatureGameNetwork.GetPaytableSS.
		/// </summary>
		public static Dictionary<string, GameData> Data = new Dictionary<string, GameData> {
			{ "rumble_rumble", new GameData {
				GameIndex = 1,
				GameName = "RumbleRumble",
				GameTitle = "Rumble Rumble",
				GameSessionSS = BaseGameNetwork.StartGameSessionSS,
				GameURLSS = TALLALOR.RumbleRumbleSS.GameNetwork.GameURLSS,
				GamePaytableSS = FeatureGameNetwork.GetPaytableSS
			}},
			{ "pure_platinum", new GameData {
				GameIndex = 2,
				GameName = "PurePlatinum",
				GameTitle = "Pure Platinum",
				GameSessionSS = BaseGameNetwork.StartGameSessionSS,
				GameURLSS = TALLALOR.pureplatinumSS.GameNetwork.GameURLSS,
				GamePaytableSS = FeatureGameNetwork.GetPaytableSS
			}},
			{ "flying_horse", new GameData {
				GameIndex = 3,
				GameName = "FlyingHorse",
				GameTitle = "Flying Horse",
				GameSessionSS = TALLALOR.flyinghorseSS.GameNetwork.StartGameSessionSS,
				GameURLSS = TALLALOR.flyinghorseSS.GameNetwork.GameURLSS,
				GamePaytableSS = FeatureGameNetwork.GetPaytableSS
			}},
			{ "mayan_gold", new GameData {
				GameIndex = 4,
				GameName = "MayanGold",
				GameTitle = "Mayan Gold",
				GameSessionSS = BaseGameNetwork.StartGameSessionSS,
				GameURLSS = TALLALOR.mayangoldSS.GameNetwork.GameURLSS,
				GamePaytableSS = FeatureGameNetwork.GetPaytableSS
			}},
			{ "big_bang_bucks", new GameData {
				GameIndex = 5,
				GameName = "BigBangBucks",
				GameTitle = "Big Bang Bucks",
				GameSessionSS = BaseGameNetwork.StartGameSessionSS,
				GameURLSS = TALLALOR.bigbangbucksSS.GameNetwork.GameURLSS,
				GamePaytableSS = FeatureGameNetwork.GetPaytableSS
			}},
			{ "king_cat", new GameData {
				GameIndex = 6,
				GameName = "KingCat",
				GameTitle = "King Cat",
				GameSessionSS = BaseGameNetwork.StartGameSessionSS,
				GameURLSS = TALLALOR.kingcatSS.GameNetwork.GameURLSS,
				GamePaytableSS = FeatureGameNetwork.GetPaytableSS
			}},
			{ "rumble_rumble_sap", new GameData {
				GameIndex = 7,
				GameName = "RumbleRumbleSAP",
				GameTitle = "Rumble Rumble SAP",
				GameSessionSS = BaseGameNetwork.StartGameSessionSS,
				GameURLSS = TALLALOR.RumbleRumbleSS_SAP.GameNetwork.GameURLSS,
				GamePaytableSS = FeatureGameNetwork.GetPaytableSS
			}},
			{ "pure_platinum_sap", new GameData {
				GameIndex = 8,
				GameName = "PurePlatinumSAP",
				GameTitle = "Pure Platinum SAP",
				GameSessionSS = BaseGameNetwork.StartGameSessionSS,
				GameURLSS = TALLALOR.pureplatinumSS_SAP.GameNetwork.GameURLSS,
				GamePaytableSS = FeatureGameNetwork.GetPaytableSS
			}},
			{ "flying_horse_sap", new GameData {
				GameIndex = 9,
				GameName = "FlyingHorseSAP",
				GameTitle = "Flying Horse SAP",
				GameSessionSS = TALLALOR.flyinghorseSS.GameNetwork.StartGameSessionSS,
				GameURLSS = TALLALOR.flyinghorseSS_SAP.GameNetwork.GameURLSS,
				GamePaytableSS = FeatureGameNetwork.GetPaytableSS
			}},
			{ "mayan_gold_sap", new GameData {
				GameIndex = 10,
				GameName = "MayanGoldSAP",
				GameTitle = "Mayan Gold SAP",
				GameSessionSS = BaseGameNetwork.StartGameSessionSS,
				GameURLSS = TALLALOR.mayangoldSS_SAP.GameNetwork.GameURLSS,
				GamePaytableSS = FeatureGameNetwork.GetPaytableSS
			}},
			{ "big_bang_bucks_sap", new GameData {
				GameIndex = 11,
				GameName = "BigBangBucksSAP",
				GameTitle = "Big Bang Bucks SAP",
				GameSessionSS = BaseGameNetwork.StartGameSessionSS,
				GameURLSS = TALLALOR.bigbangbucksSS_SAP.GameNetwork.GameURLSS,
				GamePaytableSS = FeatureGameNetwork.GetPaytableSS
			}},
			{ "king_cat_sap", new GameData {
				GameIndex = 12,
				GameName = "KingCatSAP",
				GameTitle = "King Cat SAP",
				GameSessionSS = BaseGameNetwork.StartGameSessionSS,
				GameURLSS = TALLALOR.kingcatSS_SAP.GameNetwork.GameURLSS,
				GamePaytableSS = FeatureGameNetwork.GetPaytableSS
			}},
			{ "motza_magic", new GameData {
				GameIndex = 13,
				GameName = "MotzaMagic",
				GameTitle = "Motza Magic",
				GameSessionSS = BaseGameNetwork.StartGameSessionSS,
				GameURLSS = TALLALOR.motzamagicSS.GameNetwork.GameURLSS,
				GamePaytableSS = FeatureGameNetwork.GetPaytableSS
			}},
			{ "motza_magic_sap", new GameData {
				GameIndex = 14,
				GameName = "MotzaMagicSAP",
				GameTitle = "Motza Magic SAP",
				GameSessionSS = BaseGameNetwork.StartGameSessionSS,
				GameURLSS = TALLALOR.motzamagicSS_SAP.GameNetwork.GameURLSS,
				GamePaytableSS = FeatureGameNetwork.GetPaytableSS
			}},
			{ "wild_fire_riches", new GameData {
				GameIndex = 16,
				GameName = "WildFireRiches",
				GameTitle = "Wild Fire Riches",
				GameSessionSS = BaseGameNetwork.StartGameSessionSS,
				GameURLSS = TALLALOR.wildfirerichesSS.GameNetwork.GameURLSS,
				GamePaytableSS = FeatureGameNetwork.GetPaytableSS
			}},
			{ "wild_fire_riches_sap", new GameData {
				GameIndex = 17,
				GameName = "WildFireRichesSAP",
				GameTitle = "Wild Fire Riches SAP",
				GameSessionSS = BaseGameNetwork.StartGameSessionSS,
				GameURLSS = TALLALOR.wildfirerichesSS_SAP.GameNetwork.GameURLSS,
				GamePaytableSS = FeatureGameNetwork.GetPaytableSS
			}},
			{ "pacman", new GameData {
				GameIndex = 15,
				GameName = "PacMan",
				GameTitle = "PacMan",
				GameSessionSS = TALLALOR.PacMan.GameNetwork.StartGameSessionSS,
				GameURLSS = TALLALOR.PacMan.GameNetwork.GameURLSS,
				GamePaytableSS = FeatureGameNetwork.GetPaytableSS
			}},
			{ "safari_sunset", new GameData {
				GameIndex = 18,
				GameName = "SafariSunset",
				GameTitle = "Safari Sunset",
				GameSessionSS = BaseGameNetwork.StartGameSessionSS,
				GameURLSS = TALLALOR.safarisunsetSS.GameNetwork.GameURLSS,
				GamePaytableSS = FeatureGameNetwork.GetPaytableSS
			}},
			{ "witchy_wins", new GameData {
				GameIndex = 19,
				GameName = "WitchyWins",
				GameTitle = "Witchy Wins",
				GameSessionSS = BaseGameNetwork.StartGameSessionSS,
				GameURLSS = WWNetwork.GameURLSS,
				GamePaytableSS = FeatureGameNetwork.GetPaytableSS
			}}
		};
		#endregion

		#region GetShortName
		/// <summary>
		/// Maps a GameName such as "KingCat" to its key "king_cat". The comparison is exact and
		/// case-sensitive, and null means no entry matched.
		/// </summary>
		public static string GetGameShortName(string levelname) {
			foreach (KeyValuePair<string, GameData> entry in Data) {
				if (entry.Value.GameName == levelname) {
					return entry.Key;
				}
			}
			return null;
		}
		#endregion

		#region GetShortName
		/// <summary>
		/// Same scan, but matched on GameIndex; for example, 15 gives "pacman". An unknown id,
		/// including 0, gives null.
		/// </summary>
		public static string GetGameShortName(int gameid) {
			foreach (KeyValuePair<string, GameData> entry in Data) {
				if (entry.Value.GameIndex == gameid) {
					return entry.Key;
				}
			}
			return null;
		}
		#endregion

		#region GetName
		/// <summary>
		/// Returns GameName for an index; for example, 5 gives "BigBangBucks". Returns null when no
		/// entry has that index.
		/// </summary>
		public static string GetGameName(int gameid) {
			foreach (KeyValuePair<string, GameData> entry in Data) {
				if (entry.Value.GameIndex == gameid) {
					return entry.Value.GameName;
				}
			}
			return null;
		}
		#endregion

		#region GetTitle
		/// <summary>
		/// Display-title counterpart of GetGameName; for example, 7 gives "Rumble Rumble SAP".
		/// </summary>
		public static string GetGameTitle(int gameid) {
			foreach (KeyValuePair<string, GameData> entry in Data) {
				if (entry.Value.GameIndex == gameid) {
					return entry.Value.GameTitle;
				}
			}
			return null;
		}
		#endregion

		#region GetAwardGraphic
		/// <summary>
		/// Returns the matching entry's AwardGraphic, or null when the index is unknown.
		/// </summary>
		public static string GetGameAwardGraphic(int gameid) {
			foreach (KeyValuePair<string, GameData> entry in Data) {
				if (entry.Value.GameIndex == gameid) {
					return entry.Value.AwardGraphic;
				}
			}
			return null;
		}
		#endregion

		#region GetGameID
		/// <summary>
		/// Goes through the short name rather than scanning for the index directly. For example,
		/// "MayanGoldSAP" becomes "mayan_gold_sap", which gives 10. The 0 returned for an unknown
		/// name cannot collide with a real game, since no entry uses index 0.
		/// </summary>
		public static int GetGameID( string name) {
			string shortName = GameInfo.GetGameShortName(name);
			if (shortName == null)
				return 0;
			else
				return GameInfo.Data[shortName].GameIndex;
		}
		#endregion

		/// <summary>
		/// Delegates to the entry's own URL resolver; for example, ("big_bang_bucks", "spin")
		/// returns "games/big_bang_bucks/spin.php". An unknown short name returns null, while a
		/// null short name makes ContainsKey throw ArgumentNullException.
		/// </summary>
		public static string GetGameURL(string gameShortName, string type) {
			if (Data.ContainsKey(gameShortName)) {
				return Data[gameShortName].GameURLSS(type);
			}

			return null;
		}

		/// <summary>
		/// Returns the paytable delegate itself rather than calling it, or null for an unknown
		/// short name.
		/// </summary>
		public static CustomPaytableURLSS GetGamePaytableHandler(string gameShortName) {
			if (Data.ContainsKey(gameShortName)) {
				return Data[gameShortName].GamePaytableSS;
			}

			return null;
		}
	}
}
