// Stand-in for Unity IAP's Product, ProductDefinition, ProductMetadata, ProductCollection and PurchaseEventArgs: what the store knows of each product.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public class ProductDefinition
	{
		internal ProductDefinition(string id)
		{
			this.id = id;
		}

		public string id { get; private set; }
	}

	public class ProductMetadata
	{
		internal ProductMetadata(string priceString, string description, string currencyCode)
		{
			localizedPriceString = priceString;
			localizedDescription = description;
			isoCurrencyCode = currencyCode;
		}

		public string localizedPriceString { get; private set; }
		public string localizedDescription { get; private set; }
		public string isoCurrencyCode { get; private set; }
	}

	public class Product
	{
		internal Product(ProductDefinition definition, ProductMetadata metadata, bool availableToPurchase)
		{
			this.definition = definition;
			this.metadata = metadata;
			this.availableToPurchase = availableToPurchase;
		}

		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public bool availableToPurchase { get; private set; }

		/// <summary>Set when a purchase of the product was paid; null otherwise.</summary>
		public string receipt { get; internal set; }
	}

	public class ProductCollection
	{
		readonly Product[] products;

		internal ProductCollection(IEnumerable<Product> products)
		{
			this.products = products.ToArray();
		}

		public Product[] all
		{
			get { return products.ToArray(); }
		}

		public Product WithID(string id)
		{
			return products.FirstOrDefault(p => p.definition.id == id);
		}
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}

		public Product purchasedProduct { get; private set; }
	}
}
