// The game server stand-in's store and social paths: the coin packs on sale and their purchases, the
// bundles it lists (and serves), the players' Facebook links and their friends.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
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

		/// <summary>
		/// The bundles listed, by key (a registry short name for a game's bundle): the client's
		/// resource folder that the bundle file names. One game, RumbleRumble, is offered as a
		/// download.
		/// </summary>
		public readonly Dictionary<string, string> Bundles = new Dictionary<string, string>
		{
			["client.purchase_specials"] = "bundles/SpecialOffer",
			["client.sidebar_special_coins"] = "bundles/SidebarSpecial",
			["rumble_rumble"] = "bundles/RumbleRumble"
		};

		/// <summary>Facebook as the server sees it: the users, by the access token they signed in with.</summary>
		public readonly Dictionary<string, FacebookUser> Facebook = new Dictionary<string, FacebookUser>();

		/// <summary>When set, receipts are refused as failing the store's check; the purchase stays open.</summary>
		public bool RefuseReceipts;

		JObject HandleStore(Request request, Session session)
		{
			var player = session.player;
			switch (request.Path)
			{
				case "a/get_purchase_google_list.php":
					return new JObject { ["product_list"] = ProductList(), ["currency"] = "USD" };
				case "a/add_purchase_google.php":
					return AddPurchase(request, player);
				case "a/add_purchase_google_receipt.php":
					return PurchaseReceipt(request, player);
				case "a/add_purchase_google_cancel.php":
					return CancelPurchase(request, player);
				case "a/get_game_bundles.php":
					return new JObject { ["bundles"] = new JObject(Bundles.Select(b => new JProperty(b.Key, new JObject { ["url"] = Url + "bundles/" + b.Key, ["version"] = "1" }))) };
				case "a/link_facebook.php":
					return LinkFacebook(request, session);
				case "a/logoff_facebook.php":
					player.facebookLoggedIn = false;
					return new JObject();
				case "a/my_friends.php":
					return MyFriends(player);
				case "a/fb_invitable_friends.php":
					return new JObject { ["invitable_friends"] = new JObject(FacebookFriends(player).Where(f => f.Item2 == null).Select(f => new JProperty(f.Item1.id, new JObject { ["id"] = f.Item1.id, ["name"] = f.Item1.name, ["url"] = Picture(f.Item1) }))) };
				case "a/add_my_friend.php":
					return AddFriend(request, player);
				case "a/remove_my_friend.php":
					return RemoveFriend(request, player);
				case "a/find_friends.php":
					return FindFriends(request, player);
				case "a/get_thumbnails.php":
					var thumbnails = new JObject();
					foreach (var id in Ids(request))
					{
						thumbnails[id] = "";
						thumbnails[id + "-type"] = "none";
					}
					return new JObject { ["thumbnails"] = thumbnails };
				case "a/get_avatars.php":
					return new JObject { ["avatars"] = new JObject(Ids(request).Select(id => new JProperty(id, ""))) };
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

		JObject AddPurchase(Request request, Player player)
		{
			var product = Products.FirstOrDefault(p => p.Item1 == request.Field("purchase_type"));
			if (product == null)
				throw new Refused("Unknown product");

			var purchase = new Purchase { coins = product.Item2 };
			string key = Hex(16);
			player.Purchases[key] = purchase;
			string coins = product.Item2.ToString(CultureInfo.InvariantCulture);
			return new JObject { ["purchase"] = new JObject { ["receipt_key"] = key, ["bonus_percentage"] = "0", ["base_coins"] = coins, ["bonus_coins"] = "0", ["total_coins"] = coins } };
		}

		/// <summary>The coins are granted once, for an open purchase of this player with a receipt.</summary>
		JObject PurchaseReceipt(Request request, Player player)
		{
			Purchase purchase;
			if (!player.Purchases.TryGetValue(request.Field("receipt_key") ?? "", out purchase) || purchase.receipt != null || purchase.cancelReason != null)
				throw new Refused("Invalid receipt key");
			if (string.IsNullOrEmpty(request.Field("receipt")) || RefuseReceipts)
				throw new Refused("Invalid receipt");

			purchase.receipt = request.Field("receipt");
			player.balance += purchase.coins;
			return new JObject();
		}

		JObject CancelPurchase(Request request, Player player)
		{
			Purchase purchase;
			if (!player.Purchases.TryGetValue(request.Field("receipt_key") ?? "", out purchase) || purchase.receipt != null)
				throw new Refused("Invalid receipt key");

			purchase.cancelReason = request.Field("reason") ?? "";
			return new JObject();
		}

		/// <summary>Links the player to the token's Facebook user; a user linked before brings back their own player.</summary>
		JObject LinkFacebook(Request request, Session session)
		{
			FacebookUser user;
			if (!Facebook.TryGetValue(request.Field("token") ?? "", out user))
				throw new Refused("Invalid Facebook token");

			var player = playersByKey.Values.FirstOrDefault(p => p.facebookID == user.id) ?? session.player;
			if (player.facebookID == null)
				player.name = user.name;
			player.facebookID = user.id;
			player.facebookLoggedIn = true;
			session.player = player;
			return new JObject { ["auth"] = new JObject { ["player_id"] = player.id, ["device_player_key"] = player.key } };
		}

		/// <summary>The player's Facebook friends, each with the player linked to them (null when not in the game).</summary>
		List<Tuple<FacebookUser, Player>> FacebookFriends(Player player)
		{
			var user = Facebook.Values.FirstOrDefault(u => u.id == player.facebookID);
			if (user == null)
				return new List<Tuple<FacebookUser, Player>>();
			return user.friends.Select(id => Facebook.Values.FirstOrDefault(u => u.id == id) ?? new FacebookUser { id = id, name = id })
				.Select(u => Tuple.Create(u, playersByKey.Values.FirstOrDefault(p => p.facebookID == u.id))).ToList();
		}

		static string Picture(FacebookUser user)
		{
			return "https://graph.facebook.com/" + user.id + "/picture";
		}

		static long ActiveTime(Player player)
		{
			return (player.lastActive - new DateTime(1970, 1, 1)).Ticks / 10;
		}

		/// <summary>Game friends asked both ways; a one-way ask waits on the other side.</summary>
		JObject MyFriends(Player player)
		{
			var friends = new JObject();
			var waitingOnMe = new JObject();
			var waitingOnThem = new JObject();
			foreach (var other in playersByKey.Values.Where(p => p != player))
			{
				bool asked = player.friendsAsked.Contains(other.id), askedMe = other.friendsAsked.Contains(player.id);
				var list = asked && askedMe ? friends : askedMe ? waitingOnMe : asked ? waitingOnThem : null;
				if (list != null)
					list[other.id] = new JObject { ["Friend_Player_ID"] = other.id, ["Status"] = asked && askedMe ? "Friends" : "Waiting", ["Last_Active_Time"] = ActiveTime(other), ["Name"] = other.name };
			}

			var inGame = new JObject();
			var notInGame = new JObject();
			foreach (var friend in FacebookFriends(player))
			{
				var info = new JObject { ["ID"] = friend.Item1.id, ["FB_Name"] = friend.Item1.name, ["URL"] = Picture(friend.Item1) };
				if (friend.Item2 != null)
				{
					info["Player_ID"] = friend.Item2.id;
					info["Last_Active_Time"] = ActiveTime(friend.Item2);
					info["Coins"] = friend.Item2.balance.ToString("0", CultureInfo.InvariantCulture);
					info["Level_Value"] = friend.Item2.level.ToString(CultureInfo.InvariantCulture);
				}
				(friend.Item2 != null ? inGame : notInGame)[friend.Item1.id] = info;
			}

			return new JObject
			{
				["friends"] = friends.DeepClone(),
				["game_friends"] = friends,
				["game_friends_waiting_on_me"] = waitingOnMe,
				["game_friends_waiting_on_them"] = waitingOnThem,
				["facebook_friends_in_game"] = inGame,
				["facebook_friends_not_in_game"] = notInGame
			};
		}

		JObject AddFriend(Request request, Player player)
		{
			var other = playersByKey.Values.FirstOrDefault(p => p.id == request.Field("friend_player_id"));
			if (other == null || other == player)
				throw new Refused("Unknown player");
			player.friendsAsked.Add(other.id);
			return new JObject();
		}

		JObject RemoveFriend(Request request, Player player)
		{
			var other = playersByKey.Values.FirstOrDefault(p => p.id == request.Field("friend_player_id"));
			if (other == null)
				throw new Refused("Unknown player");
			player.friendsAsked.Remove(other.id);
			other.friendsAsked.Remove(player.id);
			return new JObject();
		}

		/// <summary>Other players whose name holds the search text, in the order they joined, a page at a time.</summary>
		JObject FindFriends(Request request, Player player)
		{
			string search = request.Field("search") ?? "";
			int start, number;
			int.TryParse(request.Field("start"), out start);
			if (!int.TryParse(request.Field("number"), out number))
				number = 10;

			var found = new JObject();
			foreach (var other in Players.Where(p => p != player && p.name.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0).Skip(start).Take(number))
				found[other.id] = new JObject { ["Player_ID"] = other.id, ["Name_Public"] = other.name, ["Level_Label"] = Levels.Name(other.level) };
			return new JObject { ["players"] = found };
		}

		static IEnumerable<string> Ids(Request request)
		{
			return (request.Field("player_ids") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>A bundle's file: the name of the resource folder it holds.</summary>
		string BundleFile(string path, ref int status)
		{
			string folder;
			if (Bundles.TryGetValue(path.Substring("bundles/".Length), out folder))
				return folder;
			status = 404;
			return "Not Found";
		}

		/// <summary>For tests: a player who has not logged in on this device, as another device made them.</summary>
		public Player AddPlayer(string name)
		{
			lock (sync)
			{
				var player = new Player { id = (nextPlayerID++).ToString(CultureInfo.InvariantCulture), key = Hex(20), balance = StartBalance, level = 1, name = name };
				playersByKey[player.key] = player;
				return player;
			}
		}
	}

	public partial class Player
	{
		public string facebookID;
		public bool facebookLoggedIn;
		public DateTime lastActive = DateTime.UtcNow;
		/// <summary>The ids of the players this one asked to be friends.</summary>
		public readonly HashSet<string> friendsAsked = new HashSet<string>();
		/// <summary>The purchases, by receipt key.</summary>
		public readonly Dictionary<string, Purchase> Purchases = new Dictionary<string, Purchase>();
	}

	/// <summary>A coin pack bought: open until its receipt is accepted or it is cancelled.</summary>
	public class Purchase
	{
		public string receipt, cancelReason;
		public int coins;
	}

	/// <summary>A Facebook user: id, name and the ids of their friends.</summary>
	public class FacebookUser
	{
		public string id, name;
		public List<string> friends = new List<string>();
	}
}
