/*
 * Supplies server script paths for the _SAP variants of three games. Each class derives from the
 * GameNetwork of the matching non-SAP namespace and adds only a static GameURLSS. That method maps
 * a request-type key to a relative PHP path inside a game folder whose name ends in _sap.
 */
using UnityEngine;
using TALLALOR;

#region KingCatSS
namespace TALLALOR.kingcatSS_SAP
{
	public class GameNetwork : TALLALOR.kingcatSS.GameNetwork
	{
		
		public static string GameURLSS(string type)
		{
			switch (type)
			{
			case "spin":
				return "games/king_cat_sap/spin.php";
			case "feature_spin":
				return "games/king_cat_sap/feature_spin.php";
			case "awards":
				return "games/king_cat_sap/get_awards.php";
			case "paytable":
				return "games/king_cat_sap/paytable.php";
			case "start_session":
				return "games/king_cat_sap/game_session.php";
			case "gamble_spin":
				return "games/king_cat_sap/spin_gamble.php";
			case "gamble_finish":
				return "games/king_cat_sap/spin_gamble_finish.php";
			}
			// Keys are matched case-sensitively, so "Spin" or an unknown key falls through to
			// null, as does a null key, since a string switch on null matches no case.
			return null;
		}
	}
}
#endregion
#region MayanGoldSS
namespace TALLALOR.mayangoldSS_SAP
{
	public class GameNetwork : TALLALOR.mayangoldSS.GameNetwork
	{
		
		/// <summary>
		/// Being static, this hides the base mayangoldSS GameURLSS rather than overriding it, so
		/// the call site's named type decides which runs: "awards" gives
		/// games/mayan_gold_sap/get_awards.php here, games/mayan_gold/get_awards.php there.
		/// </summary>
		public static string GameURLSS(string type)
		{
			switch (type)
			{
			case "spin":
				return "games/mayan_gold_sap/spin.php";
			case "feature_spin":
				return "games/mayan_gold_sap/feature_spin.php";
			case "awards":
				return "games/mayan_gold_sap/get_awards.php";
			case "paytable":
				return "games/mayan_gold_sap/paytable.php";
			case "start_session":
				return "games/mayan_gold_sap/game_session.php";
			case "gamble_spin":
				return "games/mayan_gold_sap/spin_gamble.php";
			case "gamble_finish":
				return "games/mayan_gold_sap/spin_gamble_finish.php";
			}
			return null;
		}
	}
}
#endregion
#region MotzaMagicSS
namespace TALLALOR.motzamagicSS_SAP
{
	public class GameNetwork : TALLALOR.motzamagicSS.GameNetwork
	{
		
		public static string GameURLSS(string type)
		{
			switch (type)
			{
			case "spin":
				return "games/motza_magic_sap/spin.php";
			case "feature_spin":
				return "games/motza_magic_sap/feature_spin.php";
			case "awards":
				return "games/motza_magic_sap/get_awards.php";
			case "paytable":
				return "games/motza_magic_sap/paytable.php";
			case "start_session":
				return "games/motza_magic_sap/game_session.php";
			case "gamble_spin":
				return "games/motza_magic_sap/spin_gamble.php";
			case "gamble_finish":
				return "games/motza_magic_sap/spin_gamble_finish.php";
			}
			return null;
		}
	}
}
#endregion
