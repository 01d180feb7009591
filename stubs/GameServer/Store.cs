// The game server stand-in's store and social paths: the coin packs on sale, the bundles it lists,
// and the player's friends.
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		/// <summary>The coin packs on sale: product id, coins, price.</summary>
		public readonly List<Tuple<string, int, string>> Products = new List<Tuple<string, int, string>>
		{
			Tuple.Create("coins_small", 5000, "0.99"),
			Tuple.Create("coins_medium", 30000, "4.99"),
			Tuple.Create("coins_large", 80000, "9.99")
		};

		JObject HandleStore(Request request, Player player)
		{
			switch (request.Path)
			{
				case "a/get_purchase_google_list.php":
					return new JObject { ["product_list"] = ProductList(), ["currency"] = "USD" };
				case "a/get_game_bundles.php":
					return new JObject { ["bundles"] = new JObject() };
				case "a/my_friends.php":
					return new JObject
					{
						["friends"] = new JObject(),
						["game_friends"] = new JObject(),
						["game_friends_waiting_on_me"] = new JObject(),
						["game_friends_waiting_on_them"] = new JObject(),
						["facebook_friends_in_game"] = new JObject(),
						["facebook_friends_not_in_game"] = new JObject()
					};
				case "a/fb_invitable_friends.php":
					return new JObject { ["invitable_friends"] = new JObject() };
			}
			return null;
		}

		JObject ProductList()
		{
			var list = new JObject();
			foreach (var product in Products)
				list[product.Item1] = new JObject
				{
					["Name"] = product.Item1,
					["Coins"] = product.Item2.ToString(CultureInfo.InvariantCulture),
					["Red_Gems"] = "0",
					["Description"] = product.Item2 + " coins",
					["Price"] = product.Item3,
					["available"] = true
				};
			return list;
		}
	}
}
