using UnityEngine;

/// <summary>
/// A newer client is required: the player is sent to its download page.
/// </summary>
[PMModalComponent(true)]
[PMPrefab("prefabs/UpdateScreen/UpdateScreen")]
public class PMUpdateScreen : PMComponent
{
	[HideInInspector]
	public string updateURL;

	void OnClick()
	{
		Application.OpenURL(updateURL);
	}
}
