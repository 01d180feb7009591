/*
 * Reuses the Big Bang Bucks network unchanged, except that GameURLSS is hidden by a version
 * pointing at the big_bang_bucks_sap scripts.
 */
using UnityEngine;

namespace TALLALOR.bigbangbucksSS_SAP {
    public class GameNetwork : TALLALOR.bigbangbucksSS.GameNetwork
    {
        /// <summary>
        /// Static and declared new, so it is picked only when this class is named directly, as the
        /// game table does. Calls made through the base class name still get the base paths.
        /// </summary>
        public static new string GameURLSS(string type)
        {
            switch (type)
            {
                case "spin":
                    return "games/big_bang_bucks_sap/spin.php";
                case "feature_spin":
                    return "games/big_bang_bucks_sap/feature_spin.php";
                case "awards":
                    return "games/big_bang_bucks_sap/get_awards.php";
                case "paytable":
                    return "games/big_bang_bucks_sap/paytable.php";
                case "start_session":
                    return "games/big_bang_bucks_sap/game_session.php";
                case "gamble_spin":
                    return "games/big_bang_bucks_sap/spin_gamble.php";
                case "gamble_finish":
                    return "games/big_bang_bucks_sap/spin_gamble_finish.php";
            }
            return null;
        }
	}
}
