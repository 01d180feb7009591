/*
 * Reuses every RumbleRumbleSS network behavior and changes only the static GameURLSS, whose paths
 * sit under games/rumble_rumble_sap/.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JSON = JsonFx.Json;
using GameDataDict = System.Collections.Generic.Dictionary<string, object>;
using GameData = System.Object;

namespace TALLALOR.RumbleRumbleSS_SAP
{
    public class GameNetwork : TALLALOR.RumbleRumbleSS.GameNetwork
    {
        /// <summary>
        /// Being static and declared new, this hides the parent method rather than overriding it.
        /// Calls through this type get these paths, while calls through RumbleRumbleSS.GameNetwork
        /// still get the parent's.
        /// </summary>
        public new static string GameURLSS(string type)
        {
            switch (type)
            {
                case "spin":
                    return "games/rumble_rumble_sap/spin.php";
                case "feature_spin":
                    return "games/rumble_rumble_sap/feature_spin.php";
                case "awards":
                    return "games/rumble_rumble_sap/get_awards.php";
                case "paytable":
                    return "games/rumble_rumble_sap/paytable.php";
                case "start_session":
                    return "games/rumble_rumble_sap/game_session.php";
                case "gamble_spin":
                    return "games/rumble_rumble_sap/spin_gamble.php";
                case "gamble_finish":
                    return "games/rumble_rumble_sap/spin_gamble_finish.php";
            }
           
            return null;
        }
    }
}
