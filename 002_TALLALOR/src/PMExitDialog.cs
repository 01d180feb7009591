using UnityEngine;

/// <summary>
/// Asks whether to quit the game.
/// </summary>
[PMModalComponent(true)]
[PMPrefab("prefabs/ExitDialog/ExitDialog")]
public class PMExitDialog : PMComponent
{
	void Quit()
	{
		Application.Quit();
	}

	void Cancel()
	{
		Release();
	}
}
