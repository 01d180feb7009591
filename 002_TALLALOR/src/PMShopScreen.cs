using UnityEngine;

/// <summary>
/// The coin shop: a row per product of the server's list; a row's click buys it.
/// </summary>
[PMModalComponent(true)]
[PMPrefab("prefabs/Shop/ShopScreen")]
public class PMShopScreen : PMComponent
{
	/// <summary>
	/// True when the player opened the shop, false when low funds did.
	/// </summary>
	public static bool userRequest;

	public PMShopItem itemPrefab;
	public UIGrid grid;

	void Start()
	{
		if (itemPrefab == null)
			return;

		Transform parent = grid ? grid.transform : transform;

		foreach (var product in PMNetworkIAP.productList)
		{
			if (!product.Value.available)
				continue;

			var row = InstantiatePrefab(itemPrefab.gameObject, parent).GetComponent<PMShopItem>();
			row.Fill(this, product.Key, product.Value);
		}

		if (grid)
			grid.Reposition();
	}

	public void Buy(string productID)
	{
		PMNetwork.Instance.StartCoroutine(PMNetwork.Instance.Purchase(productID));
	}

	void Close()
	{
		ReleaseWithTransition<PMFadeTransition>();
	}
}
