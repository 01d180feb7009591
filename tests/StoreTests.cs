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
	protected string failure;
	protected bool purchased;

	protected StoreTest()
	{
		StandInStore.PayNextPurchase(null);
		FB.StandInClearSignIn();
		PMNetworkIAP.onPurchaseFailed = (key, reason) => failure = reason;
		PMNetworkIAP.onPurchaseSuccessful = (key, data) => purchased = true;
		Set(typeof(PMNetworkPlayer), "retrievedSpecialOffers", false);
		PlatinumRoomReminder.canShow = true;
		PMSharedData.thumbnailCache.Clear();
		PMNetworkPlayer.FriendsNotInGame = null;
	}

	/// <summary>Logs in and waits for the last of the login's requests, the invitable friends.</summary>
	protected void StartInLobby()
	{
		Assert.True(Start());
		Assert.True(EngineLoop.RunUntil(() => PMNetworkPlayer.FriendsNotInGame != null, 5000));
	}

	protected static PMNetwork Network { get { return PMNetwork.Instance; } }

	/// <summary>Runs a coroutine of the network to its end.</summary>
	protected static void Run(System.Collections.IEnumerator routine)
	{
		bool done = false;
		Network.StartCoroutine(Wrap(routine, () => done = true));
		Assert.True(EngineLoop.RunUntil(() => done, 5000));
	}

	static System.Collections.IEnumerator Wrap(System.Collections.IEnumerator routine, System.Action done)
	{
		yield return Network.StartCoroutine(routine);
		done();
	}

	protected static bool PurchasePending(string product)
	{
		return PMPlayerPrefs.HasKey("PENDING-KEY-" + product);
	}
}

public class ShopTests : StoreTest
{
	const string Shop = "UI Root/ShopScreen(Clone)";

	[Fact]
	public void ShopListsTheProductsAndAnUnpaidPurchaseIsCancelled()
	{
		Assert.True(Start());
		Example.Program.Click("UI Root/Shop");
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find(Shop + "/Grid/coins_large") != null, 5000));
		Assert.Equal("30000", GameObject.Find(Shop + "/Grid/coins_medium/Coins").GetComponent<UILabel>().text);
		Assert.Equal("$0.99", GameObject.Find(Shop + "/Grid/coins_medium/Price").GetComponent<UILabel>().text);

		Example.Program.Click(Shop + "/Grid/coins_medium");
		Assert.True(EngineLoop.RunUntil(() => PMComponent.InstanceExists<PMBusyCursor>(), 5000));
		Assert.True(EngineLoop.RunUntil(() => failure != null, 5000));

		Assert.Equal("FAIL: PaymentDeclined", failure);
		Assert.False(PMComponent.InstanceExists<PMBusyCursor>());
		var purchase = server.Players[0].Purchases.Values.Single();
		Assert.Equal("FAIL: PaymentDeclined", purchase.cancelReason);
		Assert.False(PurchasePending("coins_medium"));
		Assert.Equal(10000.0, server.Players[0].balance);
		Assert.Equal(10000.0, PMSharedData.playerBalance.Value);
	}

	[Fact]
	public void PaidPurchaseFromTheLowBalanceShopAddsTheCoins()
	{
		server.StartBalance = 0;
		Assert.True(Start());
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find(Shop + "/Grid/coins_small") != null, 5000));
		Assert.False(PMShopScreen.userRequest);

		StandInStore.PayNextPurchase("receipt-1");
		Example.Program.Click(Shop + "/Grid/coins_small");
		Assert.True(EngineLoop.RunUntil(() => purchased, 5000));

		Assert.Equal("receipt-1", server.Players[0].Purchases.Values.Single().receipt);
		Assert.Equal("coins_small", StandInStore.ConfirmedPurchases.Last());
		Assert.False(PurchasePending("coins_small"));
		Assert.True(EngineLoop.RunUntil(() => PMSharedData.playerBalance.Value == 5000, 5000));
		Assert.Null(failure);
	}

	[Fact]
	public void RefusedReceiptStaysPendingAndIsSentAgainAtTheNextStart()
	{
		server.RefuseReceipts = true;
		Assert.True(Start());
		StandInStore.PayNextPurchase("receipt-2");
		Run(Network.Purchase("coins_small"));
		Assert.True(EngineLoop.RunUntil(() => failure != null, 5000));

		Assert.Equal("ERROR TALKING TO SERVER", failure);
		Assert.True(PurchasePending("coins_small"));
		Assert.Equal(10000.0, server.Players[0].balance);
		Run(Network.Purchase("coins_small"));
		Assert.Equal("PURCHASE ALREADY PENDING", failure);

		server.RefuseReceipts = false;
		foreach (var name in new[] { "readyToPurchase", "playerAuthed", "deviceAuthed" })
			Set(typeof(PMNetworkIAP), name, false);
		Assert.True(Start());
		Assert.True(EngineLoop.RunUntil(() => purchased, 5000));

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
		FB.StandInSignIn(id, "token-" + id, name);
		var user = new GameServer.FacebookUser { id = id, name = name, friends = friends.ToList() };
		server.Facebook["token-" + id] = user;
		return user;
	}

	/// <summary>Taps Connect and waits for the link and the friend lists that follow it.</summary>
	protected void Connect()
	{
		PMNetworkPlayer.FriendsNotInGame = null;
		Example.Program.Click("UI Root/FBConnect(Clone)/Connect");
		Assert.True(EngineLoop.RunUntil(() => PMSharedData.connectedToFB && PMNetworkPlayer.FriendsNotInGame != null, 5000));
	}

	[Fact]
	public void ConnectLinksTheAccountAndListsTheFacebookFriends()
	{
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
		Assert.True(EngineLoop.RunUntil(() => PMNetworkPlayer.FriendsNotInGame != null && PMNetworkPlayer.FriendsNotInGame.ContainsKey("fb-cid"), 5000));

		Network.SendFBInvite("fb-cid");

		var request = FB.StandInAppRequests.Single();
		Assert.Equal(new[] { "fb-cid" }, request.Value);
	}
}
