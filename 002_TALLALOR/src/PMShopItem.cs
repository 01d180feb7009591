using UnityEngine;

/// <summary>
/// A shop row: the product's name, coins and price; a click buys it.
/// </summary>
public class PMShopItem : MonoBehaviour
{
	public UILabel nameLabel;
	public UILabel coinsLabel;
	public UILabel priceLabel;

	[HideInInspector]
	public string productID;

	PMShopScreen shop;

	public void Fill(PMShopScreen owner, string id, PMNetworkIAP.ProductListResponse.ProductInfo product)
	{
		shop = owner;
		productID = id;
		name = id;

		if (nameLabel)
			nameLabel.text = product.Name;
		if (coinsLabel)
			coinsLabel.text = product.Coins;
		if (priceLabel)
			priceLabel.text = product.Price;
	}

	void OnClick()
	{
		if (shop)
			shop.Buy(productID);
	}
}
