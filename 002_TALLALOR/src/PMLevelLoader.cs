using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

/// <summary>
/// The other half of PMCore.LoadScene, in each "&lt;Scene&gt;Loader" scene: fetches the target scene's
/// bundle when the build lacks it, starts the game's session, then loads PMSharedData.TargetScene.
/// No spin is allowed while it exists; a failure goes back to the lobby.
/// </summary>
[PMRegisterBase(true)]
public class PMLevelLoader : PMComponent
{
	bool failed;

	protected virtual IEnumerator Start()
	{
		string target = PMSharedData.TargetScene;

		if (!Application.CanStreamedLevelBeLoaded(target))
		{
			PMBundleLoader.GetBundle(target);

			while (!PMBundleLoader.IsAvailable(target))
				yield return 0;

			if (!PMBundleLoader.GetBundleData(target))
			{
				Fail("no bundle for " + target);
				yield break;
			}
		}

		string shortName = PMGameInfo.GameInfo.GetGameShortName(target);
		PMNetwork network = PMNetwork.Instance;

		if (shortName != null && network && network.online)
		{
			while (!PMNetworkCore.playerAuthed && !failed)
				yield return 0;

			var game = PMGameInfo.GameInfo.Data[shortName];
			PMSharedData.TargetGameID = game.GameIndex;
			PMSharedData.TargetGameShortName = shortName;

			if (game.GameSessionSS != null)
				yield return StartCoroutine(game.GameSessionSS(network, shortName, null, Fail));
			else
				yield return StartCoroutine(network.StartGameSession(game.GameIndex, "normal", null, null, Fail));

			if (failed)
				yield break;
		}

		SceneManager.LoadScene(target);
	}

	void Fail(string reason)
	{
		failed = true;
		Debug.LogError("Could not open " + PMSharedData.TargetScene + ": " + reason);
		PMSharedData.TargetGameID = 0;
		PMSharedData.TargetGameShortName = null;
		PMCore.LoadLobby();
	}
}
