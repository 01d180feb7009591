/*
 * Reuses all the flying horse networking and sends requests to the flying_horse_sap server paths
 * instead.
 */
using UnityEngine;

namespace TALLALOR.flyinghorseSS_SAP
{
	// Network setup
	public class GameNetwork : TALLALOR.flyinghorseSS.GameNetwork
	{
		#region UTILITY_METHODS

		/// <summary>
		/// Declared new because static methods cannot be overridden, so the table used depends on
		/// whether callers name this class or its base.
		/// </summary>
		public new static string GameURLSS(string type)
		{
			switch (type)
			{
			case "spin": return "games/flying_horse_sap/spin.php";
			case "feature_spin": return "games/flying_horse_sap/feature_spin.php";
			case "sub_feature_spin": return "games/flying_horse_sap/sub_feature_spin.php";
			case "awards": return "games/flying_horse_sap/get_awards.php";
			case "paytable": return "games/flying_horse_sap/paytable.php";
			case "start_session": return "games/flying_horse_sap/game_session.php";
			case "gamble_spin": return "games/flying_horse_sap/spin_gamble.php";
			case "gamble_finish": return "games/flying_horse_sap/spin_gamble_finish.php";
			}
			return null;
		}

		#endregion //UTILITY_METHODS
	}
}
