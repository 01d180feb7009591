/*
 * Reuses every wildfirerichesSS network behavior and changes only the static GameURLSS, whose
 * paths sit under games/wild_fire_riches_sap/.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JSON = JsonFx.Json;
using GameDataDict = System.Collections.Generic.Dictionary<string, object>;
using GameData = System.Object;

namespace TALLALOR.wildfirerichesSS_SAP
{
    public class GameNetwork : TALLALOR.wildfirerichesSS.GameNetwork
    {
        /// <summary>
        /// Being static and declared new, this hides the parent method rather than overriding it.
        /// Calls through this type get these paths, while calls through
        /// wildfirerichesSS.GameNetwork still get the parent's.
        /// </summary>
        public new static string GameURLSS(string type)
        {
            switch (type)
            {
                case "spin":
                    return "games/wild_fire_riches_sap/spin.php";
                case "feature_spin":
                    return "games/wild_fire_riches_sap/feature_spin.php";
                case "awards":
                    return "games/wild_fire_riches_sap/get_awards.php";
                case "paytable":
                    return "games/wild_fire_riches_sap/paytable.php";
                case "start_session":
                    return "games/wild_fire_riches_sap/game_session.php";
                case "gamble_spin":
                    return "games/wild_fire_riches_sap/spin_gamble.php";
                case "gamble_finish":
                    return "games/wild_fire_riches_sap/spin_gamble_finish.php";
            }
            return null;
        }
    }
}
