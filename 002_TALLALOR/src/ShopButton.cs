using UnityEngine;

/// <summary>
/// The shop button: opens the coin shop at the player's request.
/// </summary>
public class ShopButton : MonoBehaviour
{
	void OnClick()
	{
		if (PMComponent.InstanceExists<PMShopScreen>())
			return;

		PMShopScreen.userRequest = true;
		PMTransition.CreateTransition<PMFadeTransition, PMShopScreen>(null);
	}
}
