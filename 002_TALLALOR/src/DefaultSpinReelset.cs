/*
 * Drives the spin button for default gameplay, from the press to the moment the outcome is placed.
 * `Spin` first lets `BeforeSpin` consume the press (releasing win effects and retrying next frame,
 * finishing the win counter, or handling a low balance), then lets `AllowSpin` reject it while
 * dialogs or queued awards are pending. `TryStop` stops reelsets that are allowed to stop, and
 * `OnSpin` starts a new spin only if everything was already stopped. For each reelset `OnSpin`
 * records the bet, starts the reels, and either fetches SS stops from the server or runs
 * `ShiftReels` directly. `ShiftReels` waits for the reels to advance, sets them to the stop
 * positions, marks the reelset stoppable and fires `OnOutcomeSet` on its handlers. The `canStop`
 * map is false from spin start until then, so a stop press cannot end a spin before its outcome is
 * placed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Handles spin state of reelset using default gameplay.
/// </summary>
/// <typeparam name="GameplayType">The related gameplay calss.</typeparam>
public class DefaultSpinReelset<GameplayType> : BaseSpinReelset where GameplayType : PMComponent, IDefaultGameplay
{
    /// <summary>
    /// Result of the last `reelset.Stop()` call made by `TryStop`; it is reset to false on each
    /// press.
    /// </summary>
    [HideInInspector]
    public bool wasStopped;

    /// <summary>
    /// Did the spin manage to stop all reelsets?
    /// </summary>
    [HideInInspector]
    public bool allStopped = true;

    /// <summary>
    /// Per-reelset flag: false from spin start until `ShiftReels` has placed the outcome; `TryStop`
    /// skips reelsets that are marked false.
    /// </summary>
    private Dictionary<Reelset, bool> canStop = new Dictionary<Reelset, bool>();

    /// <summary>
    /// Set when an SS request starts, so `ShiftReelsHelper` can stretch the spin to at least one
    /// second.
    /// </summary>
    private float spinStartedTime;

    /// <summary>
    /// Reports whether any reelset still spins, refreshing the text on each call unless autoplay is
    /// on; registered as a state updater by `TryStop`.
    /// </summary>
    private bool CheckReelsetRunning()
    {
        bool running = false;
        PMCore.ForEachReelset(PMSharedData.GetAllReelsets(),
            (Reelset reelset) => // Action to be performed when a reelset is found.
            {
                if (reelset.Spinning())
                {
                    running = true;
                }
                return !running;
            }
        );

        if (!PMSharedData.autoPlay)
        {
            UpdateText();
        }

        return running;
    }

    /// <summary>
    /// Waits one frame so that released win effects are gone before the press is retried.
    /// </summary>
    private IEnumerator LateSpin()
    {
        yield return 0;

        Spin();
    }

    /// <summary>
    /// Called when a reelset is requested to spin.
    /// </summary>
    /// <param name="r">The reelset.</param>
    protected virtual void SpinTheReelset(Reelset r, int i)
    {
        // SS reels get a very large spin count so they keep spinning until the server stops
        // arrive; otherwise the count is staggered by reel, 10 for reel 0 and 30 for reel 2.
        if (PMSharedData.gameTypeSS)
        {
            r.Spin(i, 100000, true);
        }
        else
        {
            r.Spin(i, (i + 1) * 10, true);
        }
    }

    /// <summary>
    /// Runs directly or as the server callback; for SS it normalizes the spin with a delay that
    /// pads the spin to one second, e.g. 0.3 s elapsed gives 0.7 and anything over 1 s gives 0.
    /// </summary>
    private void ShiftReelsHelper(Reelset reelset, int[] startup)
    {
        if (PMSharedData.gameTypeSS)
        {
            if (!PMNetwork.Instance.online || !reelset.offline)
            {
                float delay = Mathf.Max(0.0f, 1.0f - (Time.unscaledTime - spinStartedTime));
                reelset.NormalizeSpin(delay, 8);
            }
        }

        StartCoroutine(ShiftReels(reelset, startup));
    }

    /// <summary>
    /// Called when the spin button is pressed and it passed beforespin and allowspin checks.
    /// </summary>
    protected virtual void OnSpin()
    {
        // Can start a new spin?
        if (allStopped)
        {
            if (PMComponent.GetInstance<GameplayType>(true).HasProcessedSpin())
            {
                List<Reelset> reelsets = PMSharedData.GetAllReelsets();

                // Make sure they're available.
                bool canSpin = true;
                PMCore.ForEachReelset(reelsets,
                    (Reelset r) =>
                    {
                        // A single reelset still waiting for `SpinRegistered` blocks the whole
                        // spin.
                        canSpin &= r.canSpin;
                        return true;
                    }
                );

                if (!canSpin)
                {
                    return;
                }

                bool spinStarted = false;

                // Pending totals restart at zero; the bet is summed below over all reelsets.
                PMSharedData.pendingWin = 0;
                PMSharedData.pendingBet = 0;

                PMCore.ForEachReelset(reelsets,
                    (Reelset reelset) =>
                    {
                        spinStarted = true;

                        // Decided before free games are decremented, so any spin started while
                        // free games remain counts as free.
                        PMSharedData.lastSpinType = PMSharedData.freeGames > 0 ? "free" : "normal";
                        PMSharedData.lastSpinLines = PMComponent.GetInstance<PlayerBetLines>(true).BetLines;

                        reelset.currentBet = PMComponent.GetInstance<PlayerBetLines>(true).TotalBet;
                        reelset.currentMultiplier = PMSharedData.winMultiplier;

                        reelset.TerminateAnimations(true);
                        reelset.FullHighlight();

                        reelset.canRespin = true;
                        
                        // Spin the reels.
                        int[] startData = new int[reelset.ReelsCount];
                        for (int i = 0; i < reelset.ReelsCount; i++)
                        {
                            // Start symbols are recorded before spinning so `ShiftReels` can
                            // measure how far each reel has moved.
                            startData[i] = reelset.GetReelStartSymbol(i);

                            SpinTheReelset(reelset, i);
                        }

                        canStop[reelset] = false;

                        // Shift to correct positions afterwards.
                        if (PMSharedData.gameTypeSS && !reelset.offline)
                        {
                            // Online SS reelsets clear their win and wait for the server's stops;
                            // `ShiftReelsHelper` runs when the server answers.
                            reelset.currentWin = 0;

                            spinStartedTime = Time.unscaledTime;

                            StartCoroutine(PMNetwork.Instance.GetSpinDataSS(reelset, startData, ShiftReelsHelper));
                        }
                        else
                        {
                            ShiftReelsHelper(reelset, startData);
                        }

                        PMSharedData.pendingBet += reelset.currentBet;

                        return true;
                    }
                );

                if (spinStarted)
                {
                    // If player was not awarded free spins, set balance
                    // with the seconds guess (winCurrent already includes
                    // the bet so no need to subtract it).

                    if (PMSharedData.freeGames == 0 && PMSharedData.gameTypeSS)
                    {
                        PMSharedData.pendingWinSS += PMSharedData.playerWin.Value;
                        PMSharedData.playerBalance.UpdateListeners();
                    }

                    // Sets the shared `instantBalance` flag once a spin has started.
                    PMSharedData.instantBalance = true;

                    // Prepare UI.

                    PMComponent.ReleaseInstance<PMGamble>();

                    if (!PMSharedData.autoPlay)
                    {
                        UpdateText();
                    }

                    PMComponent.ReleaseInstance<PMFeatureDialog>();
                    PMComponent.ReleaseInstance<PMFeatureWins>();

                    if (PMNetwork.Instance)
                    {
                        PMNetwork.Instance.canTick = false;
                    }

                    // Update the comments of the current player.
                    PMPlayerProgress progress = PMComponent.GetInstance<PMPlayerProgress>();
                    if (progress)
                    {
                        if (commentSpins == 0)
                        {
                            progress.UpdateLevelText(string.Empty);
                            // The level text is cleared every 3 or 4 spins, since `Random.Range(0,
                            // 2)` on ints yields 0 or 1.
                            commentSpins = 3 + UnityEngine.Random.Range(0, 2);
                        }
                        else
                        {
                            commentSpins--;
                        }
                    }

                    if (PMSharedData.gameTypeSS)
                    {
                        if (PMSharedData.lastSpinType == "free")
                        {
                            // The label is refreshed showing one fewer free game, while the shared
                            // count is restored unchanged.
                            PMSharedData.freeGames--;
                            PMComponent.GetInstance<FreeGamesLabel>(true).FixedUpdate();
                            PMSharedData.freeGames++;
                        }

                        // Hide free games indicator while spin is not finished.
                        PMCore.SetFreeGamesLabelState(false);
                    }
                    else if (PMSharedData.lastSpinType == "free")
                    {
                        // A non-SS free spin uses up one free game here.
                        PMSharedData.freeGames--;
                    }

                    if (PMSharedData.freeGames == 0)
                    {
                        // The win is cleared after a normal spin or any SS spin; a non-SS spin
                        // that used the last free game keeps the win gathered during free games.
                        if (PMSharedData.lastSpinType == "normal" || (PMSharedData.gameTypeSS))
                        {
                            PMSharedData.playerWin.Value = 0.0f;
                            PMSharedData.playerBalance.UpdateListeners();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each rejection is logged; queued awards block a spin only while no reelset is spinning.
    /// </summary>
    public override bool AllowSpin()
    {
        if (GetComponent<UIImageButton>().IsInactive)
        {
            Debug.LogWarning("Spin failed: Button inactive");
            return false;
        }

        if (PMComponent.InstanceExists<PMLevelLoader>())
        {
            Debug.LogWarning("Spin failed: Level loader exists");
            return false;
        }

        if (PMComponent.InstanceExists<PMTransition>())
        {
            Debug.LogWarning("Spin failed: Transition active");
            return false;
        }

        if (PMComponent.InstanceExists<PMLevelProgress>() || PMComponent.InstanceExists<PMLevelProgressTALLALOR>())
        {
            Debug.LogWarning("Spin failed: Level progress dialog active");
            return false;
        }

        if (PMComponent.InstanceExists<PMNewHighscore>())
        {
            Debug.LogWarning("Spin failed: New highscore active");
            return false;
        }

        if (PMAward.QueuedAwards > 0)
        {
            List<Reelset> reelsets = PMSharedData.GetAllReelsets();
            bool spinning = false;
            PMCore.ForEachReelset(reelsets,
                (Reelset reelset) =>
                {
                    // Someone is waiting an award to be resolved.
                    if (reelset.Spinning())
                    {
                        spinning = true;
                        return false;
                    }
                    return true;
                }
            );

            if (!spinning)
            {
                Debug.LogWarning("Spin failed: Queued awards");
                return false;
            }
        }

        return base.AllowSpin();
    }

    /// <summary>
    /// Returns true when the press was handled some other way and must not start a spin; false lets
    /// `Spin` continue.
    /// </summary>
    protected virtual bool BeforeSpin()
    {
        // If a win effect is playing, stop it.
        List<PMWinEffect> effects = PMComponent.GetInstances<PMWinEffect>();
        if (effects != null)
        {
            foreach (PMWinEffect effect in effects)
            {
                effect.Release();
            }
            // With win effects present, the press only releases them and retries next frame.
            StartCoroutine(LateSpin());
            return true;
        }

        // Clear any reward effects at this point if it still exists.
        PMComponent.ReleaseInstance<PMJackpotWon>();

        // Don't do anything if reelsets are running and cannot stop.
        bool spinning = false;
        List<Reelset> reelsets = PMSharedData.GetAllReelsets();
        PMCore.ForEachReelset(reelsets,
            (Reelset reelset) =>
            {
                if (reelset.Spinning())
                {
                    spinning = true;
                    return false;
                }
                return true;
            }
        );

        // Block spin while earlier spin is in progress
        if (spinning)
        {
            return false;
        }

        FreeGamesLabel freeGames = PMComponent.GetInstance<FreeGamesLabel>();
        // With the free games label active, no free games left and the win counter unfinished, the
        // press just completes the count.
        if (freeGames != null && freeGames.gameObject.activeInHierarchy && PMSharedData.freeGames == 0
            && !(PMComponent.GetInstance("DefaultGameplay") as IDefaultGameplay).WinCounterCompleted())
        {
            PMComponent.GetInstance<PMPlayerWin>(true).CompleteCount();
            return true;
        }

        // Check if player has balance for spin.

        PlayerBetLines lines = PMComponent.GetInstance<PlayerBetLines>(true);
        // For SS games the player's current win counts toward the balance needed for the bet.
        double balance = PMSharedData.gameTypeSS ? (double)PMSharedData.playerBalance + (float)PMSharedData.playerWin : (double)PMSharedData.playerBalance;
        if (balance < lines.TotalBet && PMSharedData.freeGames == 0)
        {
            // Set to max bet for free - balance can be odd and create unwinnable spins.
            lines.SetActiveBet(lines.ActiveBet, false, true);

            // Checked again after the bet reset; online this opens the shop once and stops
            // autoplay, while offline it adds ten times the total bet and lets the spin proceed.
            if (balance < lines.TotalBet)
            {
                // Open shop - if online.

                if (PMNetwork.Instance.online)
                {
                    // Stop autoplay
                    if (PMSharedData.autoPlay)
                    {
                        DisableAutoPlay();
                    }

                    if (!PMComponent.InstanceExists<PMShopScreen>())
                    {
                        PMShopScreen.userRequest = false;
                        PMTransition.CreateTransition<PMFadeTransition, PMShopScreen>(null);
                    }

                    return true;
                }
                else
                {
                    // Offline, so just increase credits.
                    PMNetwork.Instance.UpdateBalance(PMComponent.GetInstance<PlayerBetLines>(true).TotalBet * 10);
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Assumes all reelsets are stopped, then clears `allStopped` for any that still spin; those
    /// past their outcome are stopped, so a press during a spin stops it instead of starting a new
    /// one.
    /// </summary>
    private void TryStop()
    {
        wasStopped = false;
        allStopped = true;

        List<Reelset> reelsets = PMSharedData.GetAllReelsets();

        PMCore.ForEachReelset(reelsets,
            (Reelset reelset) =>
            {
                if (reelset.Spinning())
                {
                    allStopped = false;

                    if (canStop.ContainsKey(reelset) && !canStop[reelset]) { return true; }

                    wasStopped = reelset.Stop();

                    RegisterStateUpdater(CheckReelsetRunning, true);
                }

                return true;
            }
        );
    }

    /// <summary>
    /// Order: `BeforeSpin`, then `AllowSpin`, then dismiss the info box and complete the win count,
    /// then stop running reels before trying to start new ones.
    /// </summary>
    public override void Spin()
    {
        if (BeforeSpin())
        {
            return;
        }

        if (!AllowSpin())
        {
            return;
        }

        // Dismiss any infobox at this point
        if (PMComponent.InstanceExists<PMInfoBox>())
        {
            PMComponent.GetInstance<PMInfoBox>(true).Dismiss();
        }

        PMComponent.GetInstance<PMPlayerWin>(false, false).CompleteCount();
        
        TryStop();
        OnSpin();
    }

    /// <summary>
    /// Stops come from the comma-separated `nextSpinStops`, one per reel, or are random per reel
    /// when none are set; each fixed update a reel counts as done once it has moved more than 2
    /// symbols or has no spin left.
    /// </summary>
    protected virtual IEnumerator ShiftReels(Reelset reelset, int[] startup, float delay = 0)
    {
        string[] nextStops;
        if (!string.IsNullOrEmpty(reelset.nextSpinStops))
        {
            nextStops = reelset.nextSpinStops.Split(',');
        }
        else
        {
            if (PMNetwork.Instance && PMNetwork.Instance.online && !reelset.offline)
            {
                Debug.LogError("No stop positions found");
            }
            nextStops = new string[reelset.ReelsCount];
            for (int i = 0; i < reelset.ReelsCount; i++)
            {
                nextStops[i] = UnityEngine.Random.Range(0, reelset.GetReelHeight(i)).ToString();
            }
        }

        bool[] done = new bool[reelset.ReelsCount];

        while (true)
        {
            yield return new WaitForFixedUpdate();

            bool allDone = true;
            for (int i = 0; i < reelset.ReelsCount; i++)
            {
                // This reel is handled?
                if (done[i])
                {
                    continue;
                }

                // Are we at offset or lower?
                int value = reelset.GetReelStartSymbol(i);
                // Handles wraparound: with height 20, start 18 and now 1, the value becomes 21, a
                // move of 3, so the reel is done.
                if (value < startup[i]) value += reelset.GetReelHeight(i);

                if (value - startup[i] > 2 || reelset.GetRemainingSpin(i) == 0)
                {
                    done[i] = true;
                }

                if (!done[i])
                {
                    allDone = false;
                }
            }

            if (allDone)
            {
                reelset.ApplyReelIDs();
                reelset.ResetOffset();

                for (int i = 0; i < reelset.ReelsCount; i++)
                {
                    int target = reelset.TargetStartup(i);
                    // Each reel starts at its target minus its stop, so the stop position lines up
                    // with the target row.
                    reelset.SetReelStartSymbol(i, target - int.Parse(nextStops[i]), true);
                }

                reelset.currentSpinStops = reelset.nextSpinStops;

                if (delay > 0)
                {
                    yield return new WaitForSeconds(delay);
                }

                // We can stop the spin now since outcome is set.
                canStop[reelset] = true;

                // All reels have symbols to show, handle the event.
                foreach (ReelsetEventHandler handler in reelset.handlers)
                {
                    // Only handlers on active GameObjects are notified of the outcome.
                    if (!handler.gameObject.activeInHierarchy)
                    {
                        continue;
                    }
                    handler.OnOutcomeSet(reelset);
                }

                yield break;
            }
        }
    }

    public void SetCanStop(Reelset r, bool b)
    {
        canStop[r] = b;
    }
}
