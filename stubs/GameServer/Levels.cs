// The game server stand-in's player levels: names, point limits and maximum bets, and the stats
// block of the reply meta.
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public static class Levels
	{
		static readonly string[] tiers = { "Bronze", "Silver", "Gold", "Platinum", "Diamond" };

		/// <summary>"Bronze 1" to "Bronze 10", then "Silver 1"...</summary>
		public static string Name(int level)
		{
			int tier = (level - 1) / 10;
			return tiers[tier < tiers.Length ? tier : tiers.Length - 1] + " " + ((level - 1) % 10 + 1);
		}

		/// <summary>The points a level starts at: 0, 1000, 3000, 6000...</summary>
		public static long Lower(int level)
		{
			return 500L * (level - 1) * level;
		}

		/// <summary>The highest total bet a level allows.</summary>
		public static float MaxBet(int level)
		{
			return 100f * level;
		}

		/// <summary>Adds points, moving up as many levels as they reach.</summary>
		public static void AddPoints(Player player, long points)
		{
			player.points += points;
			while (player.points >= Lower(player.level + 1))
				player.level++;
		}

		public static JObject Stats(Player player)
		{
			var inv = CultureInfo.InvariantCulture;
			return new JObject
			{
				["Current_Level"] = player.level.ToString(inv),
				["Current_Level_Name"] = Name(player.level),
				["Maximum_Bet"] = MaxBet(player.level).ToString(inv),
				["Next_Level"] = (player.level + 1).ToString(inv),
				["Next_Level_Name"] = Name(player.level + 1),
				["Lower_Points_Limit"] = Lower(player.level).ToString(inv),
				["User_Points"] = player.points.ToString(inv),
				["Points_To_Advance"] = Lower(player.level + 1).ToString(inv),
				["Total_Spins"] = player.totalSpins.ToString(inv),
				["Balance_Coins"] = player.balance.ToString("0.00", inv)
			};
		}
	}
}
