// Stand-in for Unity IAP's StandardPurchasingModule, ConfigurationBuilder and UnityPurchasing: a billing stand-in whose store offers the products asked for and declines every payment.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
	public class StandardPurchasingModule : IPurchasingModule
	{
		static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

		public static StandardPurchasingModule Instance()
		{
			return instance;
		}
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(IPurchasingModule module)
		{
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			if (!products.Any(p => p.id == id))
				products.Add(new ProductDefinition(id, type));
			return this;
		}
	}

	public static class UnityPurchasing
	{
		/// <summary>The store comes up at the next frame with exactly the products asked for, each available at a plain price.</summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var products = builder.products.Select(d => new Product(d, new ProductMetadata("$0.99", d.id, "USD", 0.99m), true));
			var controller = new StandInStore.Controller(listener, new ProductCollection(products));
			EngineLoop.Post(() => listener.OnInitialized(controller, controller));
		}
	}
}
