// The billing stand-in's store: a catalogue of products and prices; every purchase is declined (PaymentDeclined) unless a test's own call has set the next one paid.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public static class StandInStore
	{
		static readonly object gate = new object();
		static string nextReceipt;
		static readonly List<string> confirmed = new List<string>();

		/// <summary>The store's catalogue: the coin packs it sells (those the game server stand-in lists) and their prices in US dollars.</summary>
		internal static readonly Dictionary<string, decimal> Catalogue = new Dictionary<string, decimal>
		{
			["coins_small"] = 0.99m,
			["coins_medium"] = 4.99m,
			["coins_large"] = 9.99m
		};

		/// <summary>
		/// For tests only: the next purchase is paid and handed to ProcessPurchase with this receipt.
		/// Null takes the setting back, so the next purchase is declined again.
		/// </summary>
		public static void PayNextPurchase(string receipt)
		{
			lock (gate)
				nextReceipt = receipt;
		}

		/// <summary>For tests only: the ids of the products whose purchase the code confirmed, oldest first.</summary>
		public static IList<string> ConfirmedPurchases
		{
			get
			{
				lock (gate)
					return confirmed.ToList();
			}
		}

		static string TakeReceipt()
		{
			lock (gate)
			{
				var receipt = nextReceipt;
				nextReceipt = null;
				return receipt;
			}
		}

		internal sealed class Controller : IStoreController, IExtensionProvider
		{
			readonly IStoreListener listener;
			readonly ProductCollection collection;

			public Controller(IStoreListener listener, ProductCollection collection)
			{
				this.listener = listener;
				this.collection = collection;
			}

			public ProductCollection products
			{
				get { return collection; }
			}

			public void InitiatePurchase(string productId, string payload)
			{
				var product = collection.WithID(productId);
				if (product == null)
				{
					var unknown = new Product(new ProductDefinition(productId), new ProductMetadata("", "", ""), false);
					EngineLoop.Post(() => listener.OnPurchaseFailed(unknown, PurchaseFailureReason.ProductUnavailable));
					return;
				}
				var receipt = TakeReceipt();
				if (receipt == null)
				{
					EngineLoop.Post(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
					return;
				}
				product.receipt = receipt;
				EngineLoop.Post(() => listener.ProcessPurchase(new PurchaseEventArgs(product)));
			}

			public void ConfirmPendingPurchase(Product product)
			{
				if (product == null)
					return;
				lock (gate)
					confirmed.Add(product.definition.id);
			}
		}
	}
}
