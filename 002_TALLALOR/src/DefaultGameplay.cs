using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The gameplay of a game scene: it owns the reelsets, shows the session's reels, unlocks the spin
/// button once every reelset has ended and registered its spin, runs autoplay and the free spins,
/// and enters and leaves the bonus feature as the spin replies award and use up free games.
/// </summary>
[PMRegisterBase(true)]
public class DefaultGameplay<Screens> : PMComponent, IDefaultGameplay where Screens : PMBaseScreens
{
	[SerializeField]
	protected Screens gameScreens;

	public List<Reelset> reelsets = new List<Reelset>();

	public AudioClip gameMusic;
	public AudioClip featureMusic;

	/// <summary>
	/// Pause between automatic spins in normal play and between feature spins.
	/// </summary>
	public float autoplayPadding = 0.5f;
	protected float autoplayPaddingFeature = 0.5f;

	/// <summary>
	/// Wins of this many total bets start the win effect, of the second the coin fountain.
	/// </summary>
	public float winEffectBets = 5f;
	public float coinFountainBets = 20f;

	bool processed = true;
	bool featureRunning;
	int reelsetsEnded, reelsetsCompleted;

	protected override void Awake()
	{
		base.Awake();

		if (reelsets.Count == 0)
			reelsets.AddRange(FindObjectsOfType<Reelset>());

		if (gameScreens == null)
			gameScreens = GetInstance<Screens>(false, true);

		PMSharedData.GetAllReelsets = GetReelsets;
		PMSharedData.GetAllActiveReelsets = () => reelsets.Where(r => r != null && r.gameObject.activeInHierarchy && !r.IsInactive).ToList();
	}

	protected virtual void Start()
	{
		ShowSessionReels();

		var network = PMNetwork.Instance;

		if (network && PMSharedData.gameTypeSS)
			network.ApplyPaytablesSS();

		PlayMusic(gameMusic);
		SetLabelContent(false);

		if (!network)
			return;

		if (PMSharedData.gameTypeSS)
		{
			if (PMNetworkGame.unfinishedFeature != null && network.online)
			{
				object spinsLeft;
				if (PMNetworkGame.unfinishedFeature.TryGetValue("spins_left", out spinsLeft))
					PMSharedData.freeGames = int.Parse(spinsLeft.ToString());

				network.ResumeUnfinishedFeatureSS();
				foreach (var reelset in reelsets)
				{
					reelset.ApplyReelIDs();
					reelset.ApplyCurrentStops();
				}
				featureRunning = true;
				InitializeFeature(true);
				StartCoroutine(NextSpin());
			}
			else if (PMNetworkGame.unfinishedSugarFrenzy != null && network.online)
			{
				object spinsLeft;
				if (PMNetworkGame.unfinishedSugarFrenzy.TryGetValue("spins_left", out spinsLeft))
					PMSharedData.freeGames = int.Parse(spinsLeft.ToString());

				network.ResumeUnfinishedSugarFrenzy();
				featureRunning = true;
				InitializeSugarFrenzy(true);
				StartCoroutine(NextSpin());
			}
		}
		else
		{
			network.ResumeUnfinishedFeature();

			if (PMSharedData.freeGames > 0)
			{
				featureRunning = true;
				InitializeFeature(true);
				StartCoroutine(NextSpin());
			}
		}
	}

	/// <summary>
	/// The session's reels and stops: SS games show where the last spin stopped; classic games show
	/// the current reels and keep the next spin's stops and strips for the first spin.
	/// </summary>
	void ShowSessionReels()
	{
		foreach (var reelset in GetAllActive())
		{
			if (PMSharedData.gameTypeSS)
			{
				reelset.reelIDs = PMSharedData.currentReels;
				reelset.currentSpinStops = PMNetworkGame.lastSpinStop;
				reelset.ApplyReelIDs();
				reelset.ApplyCurrentStops();
			}
			else
			{
				reelset.reelIDs = PMSharedData.currentReels ?? PMSharedData.pendingReels;
				reelset.ApplyReelIDs();
				reelset.reelIDs = PMSharedData.pendingReels;
				reelset.nextSpinStops = PMNetworkGame.lastSpinStop;
			}
		}
	}

	List<Reelset> GetAllActive()
	{
		return PMSharedData.GetAllActiveReelsets == null ? new List<Reelset>() : PMSharedData.GetAllActiveReelsets();
	}

	public List<Reelset> GetReelsets()
	{
		return reelsets;
	}

	public bool HasProcessedSpin()
	{
		return processed;
	}

	public bool IgnoreNetworkReels()
	{
		return false;
	}

	public bool FeatureRunning()
	{
		return featureRunning;
	}

	/// <summary>
	/// True when the win counter shows the whole win (or there is none to count).
	/// </summary>
	public bool WinCounterCompleted()
	{
		var win = GetInstance<PMPlayerWin>(false, true);
		var counter = win && win.winLabel ? win.winLabel.GetComponent<PMCounter>() : null;
		return counter == null || counter.CurrentValue >= counter.TargetValue;
	}

	public bool AllReelsetsStopped()
	{
		bool stopped = true;
		PMCore.ForEachReelset(reelsets, reelset =>
		{
			stopped &= !reelset.Spinning() && reelset.canSpin;
			return stopped;
		});
		return stopped;
	}

	public virtual void SpinStarted()
	{
		if (processed)
			reelsetsEnded = reelsetsCompleted = 0;
		processed = false;

		var win = GetInstance<PMPlayerWin>(false, true);
		if (win)
			win.HideBigWinFX();
	}

	public virtual void SpinEnded()
	{
		reelsetsEnded++;
	}

	/// <summary>
	/// Runs once every reelset has stopped, registered its spin and finished showing it (a call
	/// after a reelset's end is its completion): counts the win, re-arms the button, starts or ends
	/// the feature, and spins again in autoplay or free games.
	/// </summary>
	public void TryProcessSpin()
	{
		if (reelsetsEnded > reelsetsCompleted)
			reelsetsCompleted++;

		if (processed || !AllReelsetsStopped() || reelsetsCompleted < GetAllActive().Count)
			return;

		processed = true;

		var button = GetInstance<BaseSpinReelset>(true, false);
		if (button)
			button.Activate();

		CheckWinEffects();

		if (!featureRunning && PMSharedData.freeGames > 0)
		{
			featureRunning = true;

			if (button && PMSharedData.autoPlay)
				button.DisableAutoPlay();

			SetLabelContent(true);

			if (PMNetworkGame.sugarFrenzyFeature)
				InitializeSugarFrenzy(true);
			else
				InitializeFeature(true);

			// The first feature spin follows the intro and its transition.
			StartCoroutine(NextSpin());
			return;
		}

		if (featureRunning && PMSharedData.freeGames == 0)
		{
			DeactivateFeature();
			return;
		}

		if (PMSharedData.autoPlay || (featureRunning && PMSharedData.freeGames > 0))
			StartCoroutine(NextSpin());
	}

	IEnumerator NextSpin()
	{
		yield return new WaitForSeconds(featureRunning ? autoplayPaddingFeature : autoplayPadding);

		while (ModalExists || PMComponent.InstanceExists<PMTransition>() || PMAward.QueuedAwards > 0)
			yield return 0;

		if (!processed || !(PMSharedData.autoPlay || (featureRunning && PMSharedData.freeGames > 0)))
			yield break;

		var button = GetInstance<BaseSpinReelset>(true, false);
		if (button)
			button.Spin();
	}

	void CheckWinEffects()
	{
		float win = PMSharedData.playerWin;
		var lines = GetInstance<PlayerBetLines>(false, true);
		float bet = lines ? lines.TotalBet : 0f;

		if (win > PMSharedData.highestScore && CanTriggerHighscore())
			PMSharedData.highestScore = win;

		if (bet <= 0f || win <= 0f || reelsets.Count == 0)
			return;

		if (win >= bet * winEffectBets && CanTriggerCoins())
			PMWinEffect.GenerateWinEffect(reelsets[0], win);

		if (win >= bet * coinFountainBets && CanTriggerCoinFountain())
		{
			var playerWin = GetInstance<PMPlayerWin>(false, true);
			if (playerWin)
				playerWin.ShowBigWinFX();
		}
	}

	protected virtual bool CanTriggerHighscore()
	{
		return true;
	}

	protected virtual bool CanTriggerCoins()
	{
		return true;
	}

	protected virtual bool CanTriggerCoinFountain()
	{
		return true;
	}

	/// <summary>
	/// Feature play, and any free games still to play, show the free games label; normal play hides it.
	/// </summary>
	public void SetLabelContent(bool feature)
	{
		var label = GetInstance<FreeGamesLabel>(false, true);
		if (label)
			label.gameObject.SetActive(feature || PMSharedData.freeGames > 0);
	}

	public void PlayFeatureMusic()
	{
		PlayMusic(featureMusic);
	}

	void PlayMusic(AudioClip clip)
	{
		if (clip && PMMusicSource.instance)
			PMMusicSource.instance.PlayCrossfadeSound(clip, 1f, true);
	}

	protected virtual void InitializeFeature(bool initFeature)
	{
		featureRunning = true;
		PlayFeatureMusic();
	}

	protected virtual void InitializeSugarFrenzy(bool initFeature)
	{
		featureRunning = true;
		PlayFeatureMusic();
	}

	/// <summary>
	/// Back to normal play: the feature is over on the server too, so it is not resumed again.
	/// </summary>
	public virtual void DeactivateFeature()
	{
		featureRunning = false;
		PMNetworkGame.unfinishedFeature = null;
		PMNetworkGame.unfinishedSugarFrenzy = null;
		PMSharedData.winMultiplier = 1;
		SetLabelContent(false);
		PlayMusic(gameMusic);
	}
}
