using UnityEngine;

/// <summary>
/// The "Get" button of a lobby tile: fetches the game's bundle.
/// </summary>
public class DownloadBundleButton : MonoBehaviour
{
	public string gameName;

	void OnClick()
	{
		if (!string.IsNullOrEmpty(gameName))
			PMBundleLoader.GetBundle(gameName);
	}
}
