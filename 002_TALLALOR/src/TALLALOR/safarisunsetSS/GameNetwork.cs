/*
 * Supplies this game's request paths through a static lookup on top of BaseGameNetwork, and
 * declares nothing else.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JSON = JsonFx.Json;
using GameDataDict = System.Collections.Generic.Dictionary<string, object>;
using GameData = System.Object;

namespace TALLALOR.safarisunsetSS
{
    public class GameNetwork : BaseGameNetwork
    {
        /// <summary>
        /// Paths sit under games/dragon_lines/, and unlike the other lookups here this one also
        /// maps sugar_frenzy_spin. Any other name, null included, returns null. For example, "spin"
        /// gives games/dragon_lines/spin.php.
        /// </summary>
        public static string GameURLSS(string type)
        {
            switch (type)
            {
                case "spin":
                    return "games/dragon_lines/spin.php";
                case "feature_spin":
                    return "games/dragon_lines/feature_spin.php";
                case "sugar_frenzy_spin":
                    return "games/dragon_lines/sugar_frenzy_spin.php";
                case "awards":
                    return "games/dragon_lines/get_awards.php";
                case "paytable":
                    return "games/dragon_lines/paytable.php";
                case "start_session":
                    return "games/dragon_lines/game_session.php";
                case "gamble_spin":
                    return "games/dragon_lines/spin_gamble.php";
                case "gamble_finish":
                    return "games/dragon_lines/spin_gamble_finish.php";
            }
            return null;
        }
    }
}
