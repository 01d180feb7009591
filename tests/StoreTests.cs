/*
 * Exercises purchases, Facebook linking, friends and downloadable bundles against the test server,
 * with scripted billing and Facebook sign-in. xUnit builds a new instance for each test, so
 * StoreTest's constructor runs before every test. It leaves the next purchase unpaid and signs out
 * of Facebook. It also points the purchase callbacks at failure and purchased, and clears the
 * offers flag, the reminder, the picture cache and the invitable friends. StartInLobby logs in and
 * waits for the invitable friends, and Run drives a network coroutine to its end. The four test
 * classes build on these helpers.
 */
using System.Linq;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>
/// The store and social jobs, with the billing and sign-in stand-ins back to unpaid and signed out,
/// and the once-a-run offers and picture cache forgotten.
/// </summary>
public abstract class StoreTest : ClientTest
{
	/// <summary>
	/// Reason from the last purchase-failure callback. It stays null until a purchase fails, which
	/// the waits on it rely on.
	/// </summary>
	protected string failure;
	/// <summary>
	/// Set by the success callback; each new test instance starts with false.
	/// </summary>
	protected bool purchased;

	protected StoreTest()
	{
		// Null leaves the next purchase unpaid, which the shop test expects to end as declined.
		StandInStore.PayNextPurchase(null);
		FB.StandInClearSignIn();
		// The callbacks are static, so each test points them at its own instance's fields.
		PMNetworkIAP.onPurchaseFailed = (key, reason) => failure = reason;
		PMNetworkIAP.onPurchaseSuccessful = (key, data) => purchased = true;
		Set(typeof(PMNetworkPlayer), "retrievedSpecialOffers", false);
		PlatinumRoomReminder.canShow = true;
		PMSharedData.thumbnailCache.Clear();
		// StartInLobby and Connect wait for this null to be replaced.
		PMNetworkPlayer.FriendsNotInGame = null;
	}

	/// <summary>Logs in and waits for the last of the login's requests, the invitable friends.</summary>
	protected void StartInLobby()
	{
		Assert.True(Start());
		// A non-null list ends the wait. A list left over from an earlier test would pass at once,
		// which is why the constructor resets it.
		Assert.True(EngineLoop.RunUntil(() => PMNetworkPlayer.FriendsNotInGame != null, 5000));
	}

	protected static PMNetwork Network { get { return PMNetwork.Instance; } }

	/// <summary>Runs a coroutine of the network to its end.</summary>
	protected static void Run(System.Collections.IEnumerator routine)
	{
		bool done = false;
		// The network object runs the wrapper; done flips only after the routine itself has ended.
		Network.StartCoroutine(Wrap(routine, () => done = true));
		Assert.True(EngineLoop.RunUntil(() => done, 5000));
	}

	static System.Collections.IEnumerator Wrap(System.Collections.IEnumerator routine, System.Action done)
	{
		// Yielding a started coroutine waits for it to finish, so done is called only afterwards.
		yield return Network.StartCoroutine(routine);
		done();
	}

	protected static bool PurchasePending(string product)
	{
		// A purchase is pending while player prefs hold the key PENDING-KEY- followed by the
		// product name.
		return PMPlayerPrefs.HasKey("PENDING-KEY-" + product);
	}
}

public class ShopTests : StoreTest
{
	/// <summary>
	/// Path of the shop's instance under UI Root.
	/// </summary>
	const string Shop = "UI Root/ShopScreen(Clone)";

	[Fact]
	public void ShopListsTheProductsAndAnUnpaidPurchaseIsCancelled()
	{
		Assert.True(Start());
		Example.Program.Click("UI Root/Shop");
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find(Shop + "/Grid/coins_large") != null, 5000));
		Assert.Equal("30000", GameObject.Find(Shop + "/Grid/coins_medium/Coins").GetComponent<UILabel>().text);
		Assert.Equal("$4.99", GameObject.Find(Shop + "/Grid/coins_medium/Price").GetComponent<UILabel>().text);

		Example.Program.Click(Shop + "/Grid/coins_medium");
		// The busy cursor shows while the purchase is out and is gone once it fails.
		Assert.True(EngineLoop.RunUntil(() => PMComponent.InstanceExists<PMBusyCursor>(), 5000));
		Assert.True(EngineLoop.RunUntil(() => failure != null, 5000));

		Assert.Equal("FAIL: PaymentDeclined", failure);
		Assert.False(PMComponent.InstanceExists<PMBusyCursor>());
		// The server records the one purchase, with the store's failure reason as its cancel
		// reason. No coins are added, so the balance stays at the starting 10000.
		var purchase = server.Players[0].Purchases.Values.Single();
		Assert.Equal("FAIL: PaymentDeclined", purchase.cancelReason);
		Assert.False(PurchasePending("coins_medium"));
		Assert.Equal(10000.0, server.Players[0].balance);
		Assert.Equal(10000.0, PMSharedData.playerBalance.Value);
	}

	[Fact]
	public void PaidPurchaseFromTheLowBalanceShopAddsTheCoins()
	{
		// With no coins, the shop opens by itself after login. That is why no Shop click comes
		// first, and why userRequest stays false.
		server.StartBalance = 0;
		Assert.True(Start());
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find(Shop + "/Grid/coins_small") != null, 5000));
		Assert.False(PMShopScreen.userRequest);

		// The next purchase is paid with this receipt.
		StandInStore.PayNextPurchase("receipt-1");
		Example.Program.Click(Shop + "/Grid/coins_small");
		Assert.True(EngineLoop.RunUntil(() => purchased, 5000));

		Assert.Equal("receipt-1", server.Players[0].Purchases.Values.Single().receipt);
		Assert.Equal("coins_small", StandInStore.ConfirmedPurchases.Last());
		Assert.False(PurchasePending("coins_small"));
		// From 0, the small pack gives 5000.
		Assert.True(EngineLoop.RunUntil(() => PMSharedData.playerBalance.Value == 5000, 5000));
		Assert.Null(failure);
	}

	[Fact]
	public void RefusedReceiptStaysPendingAndIsSentAgainAtTheNextStart()
	{
		// The server refuses receipts, so the paid purchase cannot be confirmed.
		server.RefuseReceipts = true;
		Assert.True(Start());
		StandInStore.PayNextPurchase("receipt-2");
		Run(Network.Purchase("coins_small"));
		Assert.True(EngineLoop.RunUntil(() => failure != null, 5000));

		Assert.Equal("ERROR TALKING TO SERVER", failure);
		// The unconfirmed receipt stays pending, and a second buy of the same product fails with
		// PURCHASE ALREADY PENDING.
		Assert.True(PurchasePending("coins_small"));
		Assert.Equal(10000.0, server.Players[0].balance);
		Run(Network.Purchase("coins_small"));
		Assert.Equal("PURCHASE ALREADY PENDING", failure);

		server.RefuseReceipts = false;
		// The three flags are cleared before the second Start. That start sends the pending
		// receipt again, and the server now accepts it.
		foreach (var name in new[] { "readyToPurchase", "playerAuthed", "deviceAuthed" })
			Set(typeof(PMNetworkIAP), name, false);
		Assert.True(Start());
		Assert.True(EngineLoop.RunUntil(() => purchased, 5000));

		// 10000 + 5000 from the small pack = 15000, on the single player, so the restart created
		// no other player.
		Assert.Equal(15000.0, server.Players.Single().balance);
		Assert.Equal("receipt-2", server.Players[0].Purchases.Values.Single().receipt);
		Assert.Equal("coins_small", StandInStore.ConfirmedPurchases.Last());
		Assert.False(PurchasePending("coins_small"));
	}
}

public class FacebookTests : StoreTest
{
	/// <summary>The Facebook user who signs in next, as the sign-in stand-in and the server know them.</summary>
	protected GameServer.FacebookUser SignIn(string id, string name, params string[] friends)
	{
		// The token is the id with a prefix, and it is the key of the user in the server's
		// Facebook table. A later call replaces the signed-in user, while the server keeps both
		// entries.
		FB.StandInSignIn(id, "token-" + id, name);
		var user = new GameServer.FacebookUser { id = id, name = name, friends = friends.ToList() };
		server.Facebook["token-" + id] = user;
		return user;
	}

	/// <summary>Taps Connect and waits for the link and the friend lists that follow it.</summary>
	protected void Connect()
	{
		// Cleared first, so the wait below needs the list fetched after the link rather than the
		// one from login.
		PMNetworkPlayer.FriendsNotInGame = null;
		Example.Program.Click("UI Root/FBConnect(Clone)/Connect");
		Assert.True(EngineLoop.RunUntil(() => PMSharedData.connectedToFB && PMNetworkPlayer.FriendsNotInGame != null, 5000));
	}

	[Fact]
	public void ConnectLinksTheAccountAndListsTheFacebookFriends()
	{
		// Bea is already a player linked to fb-bea. Ann signs in last, so Ann is the one who
		// connects, with friends fb-bea (in the game) and fb-cid (not in it).
		var bea = server.AddPlayer("Bea");
		bea.facebookID = "fb-bea";
		SignIn("fb-bea", "Bea");
		SignIn("fb-ann", "Ann", "fb-bea", "fb-cid");
		StartInLobby();

		Connect();

		var me = server.Players.Single(p => p.id == PMSharedData.currentPlayerID.Value);
		Assert.Equal("fb-ann", me.facebookID);
		Assert.Equal("Ann", PMSharedData.currentPlayerName.Value);
		Assert.True(PMSharedData.loggedInToFB);
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("UI Root/FriendsList/Grid/" + bea.id) != null, 5000));
		// Bea counts as the one friend online.
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("UI Root/OnlineFriends").GetComponent<UILabel>().text == "1", 5000));
		Assert.True(PMNetworkPlayer.FriendsInGame.ContainsKey("fb-bea"));
		Assert.Equal(new[] { "fb-cid" }, PMNetworkPlayer.FriendsNotInGame.Keys);
	}

	[Fact]
	public void CancelledLoginLeavesThePlayerAsTheyWere()
	{
		StartInLobby();
		string id = PMSharedData.currentPlayerID.Value;

		Example.Program.Click("UI Root/FBConnect(Clone)/Connect");
		// No user is signed in, so the click's login does not go through; 20 frames give anything
		// that follows time to happen.
		EngineLoop.RunFrames(20);

		Assert.False(FB.IsLoggedIn);
		Assert.DoesNotContain("a/link_facebook.php", server.Requests);
		Assert.Equal(id, PMSharedData.currentPlayerID.Value);
		Assert.True(PMNetworkCore.playerAuthed);
		Assert.False(PMSharedData.connectedToFB);
	}

	[Fact]
	public void LinkedUserOnAnotherDeviceGetsTheirPlayerBack()
	{
		var ann = server.AddPlayer("Ann");
		ann.facebookID = "fb-ann";
		ann.balance = 777;
		SignIn("fb-ann", "Ann");
		StartInLobby();

		Connect();

		Assert.Equal(ann.id, PMSharedData.currentPlayerID.Value);
		// The stored token key decodes to Ann's key, so the device now holds Ann's account.
		Assert.Equal(ann.key, PMNetworkCore.Decode(PMPlayerPrefs.GetString("tokenkey", null)));
		Assert.True(EngineLoop.RunUntil(() => PMSharedData.playerBalance.Value == 777, 5000));
	}

	[Fact]
	public void LogoutSignsOutAndKeepsThePlayer()
	{
		SignIn("fb-ann", "Ann");
		StartInLobby();
		Connect();
		string id = PMSharedData.currentPlayerID.Value;

		Run(Network.LogoutFacebook());

		Assert.False(FB.IsLoggedIn);
		Assert.False(PMSharedData.loggedInToFB);
		Assert.False(server.Players.Single(p => p.id == id).facebookLoggedIn);
		Assert.Equal(id, PMSharedData.currentPlayerID.Value);
	}

	[Fact]
	public void DeleteAccountStartsAsANewPlayer()
	{
		SignIn("fb-ann", "Ann");
		StartInLobby();
		Connect();
		string id = PMSharedData.currentPlayerID.Value;

		// After the deletion the client is authenticated as a new player with no Facebook link.
		Run(Network.DeleteAccount());

		Assert.False(FB.IsLoggedIn);
		Assert.True(PMNetworkCore.playerAuthed);
		Assert.NotEqual(id, PMSharedData.currentPlayerID.Value);
		Assert.Null(server.Players.Single(p => p.id == PMSharedData.currentPlayerID.Value).facebookID);
	}

	[Fact]
	public void InviteGoesToAFriendNotInTheGame()
	{
		SignIn("fb-ann", "Ann", "fb-cid");
		StartInLobby();
		Connect();
		// Waits until fb-cid is among the invitable friends before sending the invite.
		Assert.True(EngineLoop.RunUntil(() => PMNetworkPlayer.FriendsNotInGame != null && PMNetworkPlayer.FriendsNotInGame.ContainsKey("fb-cid"), 5000));

		Network.SendFBInvite("fb-cid");

		// One app request went out, addressed to fb-cid alone.
		var request = FB.StandInAppRequests.Single();
		Assert.Equal(new[] { "fb-cid" }, request.Value);
	}
}

public class FriendsTests : StoreTest
{
	/// <summary>
	/// Evaluated on every access, so it finds the friends list present at that moment.
	/// </summary>
	static PMFriendsList List { get { return PMComponent.GetInstance<PMFriendsList>(false); } }

	static GameServer.Player Me(GameServer.Server server)
	{
		return server.Players.Single(p => p.id == PMSharedData.currentPlayerID.Value);
	}

	void RefreshFriends()
	{
		PMNetworkPlayer.FriendsNotInGame = null;
		// Chains the friend list into the invitable list, which then repopulates the shown list.
		// The wait ends once FriendsNotInGame is no longer null.
		Network.StartCoroutine(Network.GetFriendList(() => Network.StartCoroutine(Network.GetInvitableFriendList(ShowOnlineFriends.PopulateFriendsList)), false));
		Assert.True(EngineLoop.RunUntil(() => PMNetworkPlayer.FriendsNotInGame != null, 5000));
	}

	[Fact]
	public void FindFriendsListsTheOtherPlayersWithTheirPictures()
	{
		var bea = server.AddPlayer("Bea");
		var cid = server.AddPlayer("Cid");
		StartInLobby();

		Run(Network.FindFriends(List, 0, 10));

		Assert.NotNull(List.GetFriend(bea.id));
		Assert.NotNull(List.GetFriend(cid.id));
		Assert.Null(List.GetFriend(PMSharedData.currentPlayerID.Value));
		// Pictures arrive after the entries, so this waits for Cid's image.
		Assert.True(EngineLoop.RunUntil(() => List.GetFriend(cid.id).FriendImage != null, 5000));
		Assert.Equal("Cid", GameObject.Find("UI Root/FriendsList/Grid/" + cid.id + "/Name").GetComponent<UILabel>().text);
	}

	[Fact]
	public void AddedFriendWhoAskedBackIsListedUntilRemoved()
	{
		var bea = server.AddPlayer("Bea");
		StartInLobby();
		// Bea has already asked the player, so adding her makes the friendship mutual and she is
		// listed.
		bea.friendsAsked.Add(PMSharedData.currentPlayerID.Value);

		Run(Network.AddFriend(bea.id, null));
		RefreshFriends();
		Assert.NotNull(List.GetFriend(bea.id));

		Run(Network.RemoveFriend(bea.id, null));
		RefreshFriends();
		Assert.Null(List.GetFriend(bea.id));
		// Removing the friend also clears Bea's ask.
		Assert.Empty(bea.friendsAsked);
	}

	[Fact]
	public void FriendsAreOnlineForFiveMinutesAndOneWayAsksWait()
	{
		var bea = server.AddPlayer("Bea");
		var cid = server.AddPlayer("Cid");
		var dan = server.AddPlayer("Dan");
		var eve = server.AddPlayer("Eve");
		StartInLobby();
		var me = Me(server);
		// Asks: me to Bea, Cid and Eve; Bea, Cid and Dan to me. Only Bea and Cid are mutual
		// friends, while Dan and Eve stay one-way requests.
		me.friendsAsked.UnionWith(new[] { bea.id, cid.id, eve.id });
		bea.friendsAsked.Add(me.id);
		cid.friendsAsked.Add(me.id);
		dan.friendsAsked.Add(me.id);
		bea.lastActive = System.DateTime.UtcNow.AddMinutes(-4);
		// Bea was active 4 minutes ago and is online; Cid was active 6 minutes ago and is not. The
		// online cut-off therefore lies between the two.
		cid.lastActive = System.DateTime.UtcNow.AddMinutes(-6);

		RefreshFriends();

		Assert.True(((PMFriendsListItem)List.GetFriend(bea.id)).online);
		Assert.False(((PMFriendsListItem)List.GetFriend(cid.id)).online);
		Assert.Null(List.GetFriend(dan.id));
		Assert.Equal("1", GameObject.Find("UI Root/OnlineFriends").GetComponent<UILabel>().text);
		// Dan asked the player, so his request waits on the player; the player asked Eve, so hers
		// waits on her.
		Assert.Equal("Waiting on You", PMNetworkPlayer.FriendsRequests[dan.id].Status);
		Assert.Equal("Waiting on Them", PMNetworkPlayer.FriendsRequests[eve.id].Status);
	}
}

public class BundleTests : StoreTest
{
	[Fact]
	public void SpecialOfferOpensInTheLobbyOnceTheFacebookOfferIsClosed()
	{
		StartInLobby();
		Assert.True(EngineLoop.RunUntil(() => PMBundleLoader.IsAvailable("client.purchase_specials"), 5000));
		// For 100 frames after the offer bundle is ready, the open Facebook dialog keeps the
		// special offer from showing.
		EngineLoop.RunFrames(100);
		Assert.False(PMComponent.InstanceExists<PMSpecialOffer>());

		Example.Program.Click("UI Root/FBConnect(Clone)/Close");
		Assert.True(EngineLoop.RunUntil(() => PMComponent.InstanceExists<PMSpecialOffer>(), 5000));

		// The offer is placed directly under UI Root.
		Assert.Equal("UI Root", PMComponent.GetInstance<PMSpecialOffer>(false).transform.parent.name);
		Assert.True(EngineLoop.RunUntil(() => PMComponent.ModalExists && PlatinumRoomReminder.canShow, 5000));
		// Once the offer is shown, its bundle is no longer reported as available.
		Assert.False(PMBundleLoader.IsAvailable("client.purchase_specials"));
	}

	[Fact]
	public void SidebarBundleGoesIntoTheSidebarOnce()
	{
		StartInLobby();
		Assert.True(EngineLoop.RunUntil(() => PMComponent.InstanceExists<PMSidebarBundle>(), 5000));

		// A second key login downloads the sidebar bundle again, for two requests in all.
		Run(Network.ForceKeyLogin());
		Assert.True(EngineLoop.RunUntil(() => server.Requests.Count(r => r == "bundles/client.sidebar_special_coins") == 2 && !PMBundleLoader.IsDownloading("client.sidebar_special_coins"), 5000));
		EngineLoop.RunFrames(100);

		var sidebar = GameObject.Find("UI Root/Sidebar").transform;
		// Even after two downloads, the sidebar holds one child, with bundle id coins.
		Assert.Equal(1, sidebar.childCount);
		Assert.Equal("coins", sidebar.GetChild(0).GetComponent<PMSidebarBundle>().bundleID);
	}

	[Fact]
	public void GetDownloadsTheGamesBundleAndTheTileOpens()
	{
		// The server now serves a bundle for king_cat, so the tile needs a download before it
		// opens.
		server.Bundles["king_cat"] = "bundles/KingCat";
		StartInLobby();
		var status = GameObject.Find("UI Root/Games/KingCat/Status").transform;
		Assert.True(EngineLoop.RunUntil(() => status.Find("ProgressBar/Button").gameObject.activeInHierarchy, 5000));
		Example.Program.Click("UI Root/Games/KingCat");
		// Clicking the tile before the download leaves the lobby in place.
		EngineLoop.RunFrames(20);
		Assert.Equal(PMSharedData.LobbyScene, PMCore.ActiveSceneName);

		Assert.Equal(0f, PMBundleLoader.LoadingProgress("KingCat"));
		Example.Program.Click("UI Root/Games/KingCat/Status/ProgressBar/Button");
		// The progress bar hides when the download finishes, at progress 1 and with the bundle
		// cached.
		Assert.True(EngineLoop.RunUntil(() => !status.Find("ProgressBar").gameObject.activeSelf, 5000));

		Assert.Contains("bundles/king_cat", server.Requests);
		Assert.Equal(1f, PMBundleLoader.LoadingProgress("KingCat"));
		Assert.True(PMBundleLoader.IsCached("KingCat"));
		Assert.True(Example.Program.OpenGame("KingCat"));
	}
}
