// Stand-in for Unity IAP's StandardPurchasingModule, ConfigurationBuilder and UnityPurchasing: a billing stand-in whose store offers the products of its catalogue at their prices and declines every payment.
using System.Collections.Generic;
using System.Globalization;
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
				products.Add(new ProductDefinition(id));
			return this;
		}
	}

	public static class UnityPurchasing
	{
		/// <summary>The store comes up at the next frame with the products asked for: those of its catalogue available at their prices, the others not.</summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var products = builder.products.Select(d => StandInStore.Catalogue.ContainsKey(d.id)
				? new Product(d, new ProductMetadata("$" + StandInStore.Catalogue[d.id].ToString(CultureInfo.InvariantCulture), d.id, "USD"), true)
				: new Product(d, new ProductMetadata("", "", ""), false));
			var controller = new StandInStore.Controller(listener, new ProductCollection(products));
			EngineLoop.Post(() => listener.OnInitialized(controller, controller));
		}
	}
}
