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
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find(Shop + "/Grid/coins_large") != null, 100));
		Assert.Equal("30000", GameObject.Find(Shop + "/Grid/coins_medium/Coins").GetComponent<UILabel>().text);
		Assert.Equal("$0.99", GameObject.Find(Shop + "/Grid/coins_medium/Price").GetComponent<UILabel>().text);

		Example.Program.Click(Shop + "/Grid/coins_medium");
		Assert.True(EngineLoop.RunUntil(() => PMComponent.InstanceExists<PMBusyCursor>(), 500));
		Assert.True(EngineLoop.RunUntil(() => failure != null, 1000));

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
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find(Shop + "/Grid/coins_small") != null, 100));
		Assert.False(PMShopScreen.userRequest);

		StandInStore.PayNextPurchase("receipt-1");
		Example.Program.Click(Shop + "/Grid/coins_small");
		Assert.True(EngineLoop.RunUntil(() => purchased, 1000));

		Assert.Equal("receipt-1", server.Players[0].Purchases.Values.Single().receipt);
		Assert.Equal("coins_small", StandInStore.ConfirmedPurchases.Last());
		Assert.False(PurchasePending("coins_small"));
		Assert.True(EngineLoop.RunUntil(() => PMSharedData.playerBalance.Value == 5000, 100));
		Assert.Null(failure);
	}

	[Fact]
	public void RefusedReceiptStaysPendingAndIsSentAgainAtTheNextStart()
	{
		server.RefuseReceipts = true;
		Assert.True(Start());
		StandInStore.PayNextPurchase("receipt-2");
		Run(Network.Purchase("coins_small"));
		Assert.True(EngineLoop.RunUntil(() => failure != null, 1000));

		Assert.Equal("ERROR TALKING TO SERVER", failure);
		Assert.True(PurchasePending("coins_small"));
		Assert.Equal(10000.0, server.Players[0].balance);
		Run(Network.Purchase("coins_small"));
		Assert.Equal("PURCHASE ALREADY PENDING", failure);

		server.RefuseReceipts = false;
		foreach (var name in new[] { "readyToPurchase", "playerAuthed", "deviceAuthed" })
			Set(typeof(PMNetworkIAP), name, false);
		Assert.True(Start());
		Assert.True(EngineLoop.RunUntil(() => purchased, 1000));

		Assert.Equal(15000.0, server.Players.Single().balance);
		Assert.Equal("receipt-2", server.Players[0].Purchases.Values.Single().receipt);
		Assert.Equal("coins_small", StandInStore.ConfirmedPurchases.Last());
		Assert.False(PurchasePending("coins_small"));
	}
}
