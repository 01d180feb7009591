/*
 * Static helpers shared by the game: scene loading that resets the shared session values, a
 * server-clock offset, reelset iteration and waiting, weighted random picks, a float modulo, and
 * recursive layer setting.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class PMCore : PMSharedData
{
	/// <summary>
	/// Blocks a second LoadScene until the first one's callback has run.
	/// </summary>
	public static bool loadingScene = false;
	private static System.TimeSpan timeOffset = new System.TimeSpan(0L);
	
	/// <summary>
	/// Truncated modulo; the result takes the sign of x. For example, FMOD(7.5, 2) = 7.5 - 2*3 =
	/// 1.5, and FMOD(-7.5, 2) = -7.5 + 6 = -1.5.
	/// </summary>
	public static float FMOD(float x, float y)
	{
		return x - y * (int)(x / y);
	}
	
	public static void LoadLobby()
	{
		PMMusicSource.instance.StopSound(-1);
		PMSharedData.pendingWin = 0f;
		PMSharedData.pendingBet = 0f;
		PMSharedData.playerWin.Value = 0f;
		PMSharedData.playerBalance.Value = 0.001f;
		LoadScene(PMSharedData.LobbyScene, 1);
	}
	
	/// <summary>
	/// The registry and the storage listeners are cleared just before the switch. The requested
	/// name goes into TargetScene, but the scene loaded here is name plus "Loader".
	/// </summary>
	public static void LoadScene(string name, int version=1)
	{
		if (loadingScene)
			return;
		
		loadingScene = true;
		
		PMStaticCoroutineInstance.Instance.StartCoroutine(PMNetworkCore.WaitForRequests(() =>
		{
			PMSharedData.instantBalance = true;
			PMSharedData.pendingWin = 0f;
			PMSharedData.pendingBet = 0f;
			PMSharedData.playerWin.Value = 0f;
			PMSharedData.winMultiplier = 1f;
			PMSharedData.autoPlay = false;
			PMSharedData.GetAllReelsets = null;
			PMComponent.ClearAll();
			PMSharedStorage.ClearAllListeners();
			PMSharedData.TargetScene = name;
			SceneManager.LoadScene(name + "Loader");
			loadingScene = false;
		}));
	}
	
	/// <summary>
	/// Stores how far the local UTC clock runs ahead of the server's. UTCNow subtracts that offset:
	/// if the local clock is 5 s ahead, UTCNow returns local time minus 5 s.
	/// </summary>
	public static void ParseUTCTime(string time)
	{
		var serverTime = System.DateTime.Parse(time, null, System.Globalization.DateTimeStyles.AdjustToUniversal);
		timeOffset = System.DateTime.UtcNow.Subtract(serverTime);
	}
	
	public static void ParseUTCTime(long time)
	{
		var serverTime = PMNetworkCore.ServerTimeToDateTime(time);
		timeOffset = System.DateTime.UtcNow.Subtract(serverTime);
	}
	
	public static System.DateTime UTCNow()
	{
		return System.DateTime.UtcNow.Subtract(timeOffset);
	}
	
	/// <summary>
	/// Skips null, hierarchy-inactive and IsInactive reelsets. If the action returns false, the
	/// loop stops.
	/// </summary>
	public static void ForEachReelset(List<Reelset> reelsets, ReelsetAction action)
	{
		if (reelsets == null)
			return;
		
		foreach (var reelset in reelsets)
		{
			if (reelset == null)
				continue;
			
			if (!reelset.gameObject.activeInHierarchy)
				continue;
			
			if (reelset.IsInactive)
				continue;
			
			if (!action(reelset))
				break;
		}
	}
	
	/// <summary>
	/// Checks once per frame and ends when no active reelset reports Spinning; a null provider or a
	/// null list ends it at once.
	/// </summary>
	public static IEnumerator WaitForReelsets()
	{
		if (PMSharedData.GetAllReelsets == null)
			yield break;
		
		var reelsets = PMSharedData.GetAllReelsets();
		
		if (reelsets == null)
			yield break;
		
		while (true)
		{
			bool done = true;
			
			ForEachReelset(reelsets, (Reelset r) =>
			{
				if (r.Spinning())
				{
					done = false;
					return false;
				}
				
				return true;
			});
			
			if (done)
				break;
			
			yield return 0;
		}
		
		yield break;
	}
	
	public static void SetFreeGamesLabelState(bool state)
	{
		var label = PMComponent.GetInstance<FreeGamesLabel>(false, true);
		
		if (label)
		{
			label.enabled = state;
		}
	}
	
	/// <summary>
	/// Walks the odds, subtracting each one until the pick falls within the current weight. For
	/// example, odds {1,2,1} give a total of 4; a pick of 2.5 skips the first item (2.5 &gt; 1),
	/// leaving 1.5, which is at most 2, so the second item is returned.
	/// </summary>
	public static T WeightedSelection<T>(T[] items, float[] odds)
	{
		if (odds.Length != items.Length)
		{
			Debug.LogError("Invalid input for weighted selection");
			return default(T);
		}
		
		float total = 0f;
		
		for (int i = 0; i < odds.Length; i++)
			total += odds[i];
		
		float pick = Random.Range(0f, total);
		
		for (int i = 0; i < odds.Length; i++)
		{
			if (pick <= odds[i])
				return items[i];
			
			pick -= odds[i];
		}
		
		Debug.LogError("Couldn't select an item from the list");
		return default(T);
	}
	
	public static void SetLayerRecursively(GameObject o, int layer)
	{
		if (o == null)
			return;
		
		o.layer = layer;
		
		foreach (Transform child in o.transform)
		{
			SetLayerRecursively(child.gameObject, layer);
		}
	}
	
	public static string ActiveSceneName
	{
		get
		{
			return SceneManager.GetActiveScene().name;
		}
	}
}
