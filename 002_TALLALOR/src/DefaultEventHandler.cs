/*
 * Handles the reelset events of a default reel game, from reel landings to spin end. As reels land
 * it counts scatters that award free games and may extend the reels still spinning into a respin.
 * It determines wins either from server-sent matches (SS games) or from local payline checks, and
 * for non-SS games it adds the payout to the shared pending win. It then awards free games and
 * registers the spin with the network, whose callback `SpinRegistered` lets the reelset spin again
 * and asks the gameplay to process the next queued spin. At spin end the win moves into the
 * player's win total, paylines are animated and a win streak is tracked, with state shared through
 * `PMSharedData` statics and the `currentWin` field.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Handles events for default gameplay.
/// </summary>
/// <typeparam name="GameplayType">The related gameplay calss.</typeparam>
public class DefaultEventHandler<GameplayType> : SoundHandler where GameplayType : PMComponent, IDefaultGameplay
{
    /// <summary>
    /// Optional extra total that grows by every nonzero win in `RegisterWin`, even when
    /// `ignoreWins` is set; on a zero win only its listeners are refreshed.
    /// </summary>
    [HideInInspector]
    public PMSharedFloat winStorage;

    /// <summary>
    /// Do not update the player balance with wins.
    /// </summary>
    [HideInInspector]
    public bool ignoreWins;

    /// <summary>
    /// Whether the handler is allowing online games.
    /// </summary>
    public bool online = true;

    /// <summary>
    /// Amount of extra respins rewarded to the player.
    /// </summary>
    public int extraSpin = 10;

    /// <summary>
    /// Amount of extra respins rewarded to the player when the last spin was in the main game.
    /// </summary>
    public int extraSpinFeature = 10;

    /// <summary>
    /// Wins of this amount count as big wins.
    /// </summary>
    public int bigWinLimit = 10;

    /// <summary>
    /// Number of consecutive normal spins with a positive win; a free spin or a losing spin resets
    /// it to zero in `SpinCompleted`.
    /// </summary>
    protected int winsInARow;

    /// <summary>
    /// Win of the latest spin: set by `UpdateWins` for non-SS games, replaced by
    /// `reelset.currentWin` for SS games in `SpinCompleted`.
    /// </summary>
    protected float currentWin;

    /// <summary>
    /// Sum of the server's `extra_spins` over all scatter matches, rebuilt by `ProcessScatters`
    /// each time it runs; SS games use it as the extra free games count.
    /// </summary>
    protected int extra_spins;

    /// <summary>
    /// Registers the spin with its data.
    /// </summary>
    /// <param name="reelset">The reelset object.</param>
    protected void SpinRegistered(Reelset reelset)
    {
        // Server reel IDs are taken only when the gameplay does not ignore network reels and the
        // game is not SS.
        if (!PMComponent.GetInstance<GameplayType>(true).IgnoreNetworkReels() && !PMSharedData.gameTypeSS)
        {
            reelset.reelIDs = PMSharedData.pendingReels;
        }

        // Reopens the reelset for spinning; `DetermineWins` cleared this flag, and `OnSpin`
        // refuses to start while any reelset has it false.
        reelset.canSpin = true;

        // The next queued spin is tried only after the reelset is spinnable again.
        PMComponent.GetInstance<GameplayType>(true).TryProcessSpin();
    }

    /// <summary>
    /// Awards free games to the player.
    /// </summary>
    /// <param name="reelset">The reelset object.</param>
    /// <param name="scatters">Amount of scattes landed.</param>
    protected virtual void AwardFreeGames(Reelset reelset, int scatters)
    {
        // Tables are indexed by scatters minus `minScatters`, e.g. with `minScatters` 3 and 4
        // scatters the entry at index 1 is used; SS games skip the threshold because their counts
        // come from the server.
        if (scatters < minScatters && !PMSharedData.gameTypeSS)
        {
            return;
        }

        if (PMSharedData.lastSpinType == "free")
        {
            // During free spins, SS games use the server's extra spins while others look up the
            // extra games table.
            int extra = PMSharedData.gameTypeSS ? extra_spins : extraGamesBonus[scatters - minScatters];
            if (extra > 0)
            {
                // SS games leave the shared free games count unchanged here; only the sound and
                // the label's extra count react.
                if (!PMSharedData.gameTypeSS)
                {
                    PMSharedData.freeGames += extra;
                }

                if (soundOn)
                {
                    PMMusicSource.instance.PlayOneShot(bellSound);
                }

                // Cancels a pending clear of the label's extra count, which `SpinCompleted` starts
                // by name, so newly won extra games stay visible.
                StopCoroutine("RemoveExtraGames");

                // Adds to any extra games still shown from an earlier spin.
                PMComponent.GetInstance<FreeGamesLabel>().extraGames += extra;
            }
        }
        else
        {
            // An SS game outside free spins only plays the bell if free games are already present;
            // the count is not set here.
            if (PMSharedData.gameTypeSS)
            {
                if (PMSharedData.freeGames > 0 && soundOn)
                {
                    PMMusicSource.instance.PlayOneShot(bellSound);
                }
            }
            else
            {
                // Replaces the count with the table entry, so an entry of 0 awards nothing and
                // plays no bell.
                PMSharedData.freeGames = freeGamesBonus[scatters - minScatters];

                if (PMSharedData.freeGames > 0 && soundOn)
                {
                    PMMusicSource.instance.PlayOneShot(bellSound);
                }
            }
        }
    }

    /// <summary>
    /// Adds each server scatter match's coins to its symbol's pays and sums its extra spins; the
    /// symbol is looked up by the part of the key after the first '-', e.g. "a-b" gives "b", and a
    /// key without '-' is used whole.
    /// </summary>
    protected virtual void ProcessScatters(Reelset reelset, PMNetworkGame.SSMatchDataList scattersData)
    {
        // Reset first so extra spins from a previous spin are not carried over.
        extra_spins = 0;

        bool foundScatters = false;

        foreach (var entry in scattersData)
        {
            PMNetworkGame.SSMatchData scatters = entry.Value;
            foreach (var item in scatters.matches)
            {
                if (item.Value.coins > 0 || (item.Value.extra_spins > 0 && PMSharedData.lastSpinType == "free"))
                {
                    foundScatters = true;
                }

                SymbolData data = reelset.symbols.GetSymbolData(item.Key.Substring(item.Key.IndexOf("-") + 1));
                // Pays accumulate, so several matches on the same symbol add up.
                data.pays += item.Value.coins;
                extra_spins += item.Value.extra_spins;
            }
        }

        // A second pass is needed because once any match pays, every matched symbol is forced to
        // animate, including matches with zero coins.
        if (foundScatters)
        {
            foreach (var entry in scattersData)
            {
                PMNetworkGame.SSMatchData scatters = entry.Value;
                foreach (var item in scatters.matches)
                {
                    SymbolData data = reelset.symbols.GetSymbolData(item.Key.Substring(item.Key.IndexOf("-") + 1));
                    data.forceAnimation = true;
                }
            }
        }
    }

    /// <summary>
    /// Registers the spin after a quarter-second wait instead of at once.
    /// </summary>
    protected IEnumerator DelayedSpin(Reelset reelset)
    {
        yield return new WaitForSeconds(0.25f);

        SpinRegistered(reelset);
    }

    /// <summary>
    /// Win = multiplier × bet × (payline payout ÷ divisor + scatter payout), where the divisor is
    /// the minimum bet for dynamic configs and the spin's line count otherwise; e.g. multiplier 2,
    /// bet 1, payout 50, 25 lines, scatter payout 3 gives 2 × 1 × (2 + 3) = 10.
    /// </summary>
    public virtual float UpdateWins(Reelset reelset)
    {
        List<int> scatters = new List<int>();
        // Collects the index of every scatter symbol so their pay info can be summed.
        for (int i = 0; i < reelset.symbols.SymbolCount; i++)
        {
            if (reelset.symbols.GetSymbolData(i).scatter)
            {
                scatters.Add(i);
            }
        }

        float scatterPayout = 0.0f;
        for (int i = 0; i < scatters.Count; i++)
        {
            scatterPayout += reelset.GetSymbolPayInfo(scatters[i]);
        }

        // Refreshed from the shared multiplier so the result uses the multiplier current at
        // evaluation time.
        reelset.currentMultiplier = PMSharedData.winMultiplier;

        float win =
            reelset.currentMultiplier
                * reelset.currentBet
                * ((reelset.paylines.CurrentConfig.GetTotalPayout() / (reelset.paylines.CurrentConfig.Dynamic ? PMComponent.GetInstance<PlayerBetLines>(true).MinBet : PMSharedData.lastSpinLines))
                + scatterPayout);

        // With `ignoreWins` the win is still returned and kept as `currentWin`, but the pending
        // win is not raised.
        if (!ignoreWins)
        {
            PMSharedData.pendingWin += win;
        }

        return win;
    }

    /// <summary>
    /// Moves a win into the player's win total; `updatePending` takes it back out of the pending
    /// win, which for non-SS games undoes what `UpdateWins` added.
    /// </summary>
    public void RegisterWin(Reelset reelset, float wins, bool updatePending = false)
    {
        if (wins != 0)
        {
            if (!ignoreWins)
            {
                if (updatePending)
                {
                    PMSharedData.pendingWin -= wins;
                }
                PMSharedData.playerWin.Value += wins;
            }
            if (winStorage != null)
            {
                winStorage.Value += wins;
            }
        }
        else
        {
            // A zero win changes no value but still notifies listeners so displays refresh.
            PMSharedData.playerWin.UpdateListeners();
            if (winStorage != null)
            {
                winStorage.UpdateListeners();
            }
        }
    }

    public void AnimatePaylines(Reelset reelset)
    {
        bool playShineSound = reelset.AnimateWinningScatters();

        // The payline animator is optional on this GameObject; without one only the scatter
        // animation runs.
        PaylineAnimator animator = gameObject.GetComponent<PaylineAnimator>();
        if (animator != null)
        {
            animator.StartPaylineAnimation(playShineSound ? 2.0f : 0.0f);
        }
    }

    /// <summary>
    /// Hides the free games label and blocks new spins before any evaluation, so the reelset stays
    /// closed until `SpinRegistered` reopens it.
    /// </summary>
    public void DetermineWins(Reelset reelset, bool late)
    {
        PMCore.SetFreeGamesLabelState(false);

        reelset.canSpin = false;

        // Server matches are used only for SS games whose active payline config comes from the
        // server, while online and with matches present; otherwise paylines are checked locally.
        if (PMSharedData.gameTypeSS && reelset.paylines.GetPaylineConfig(reelset.paylines.activeConfig).fromServer && PMNetwork.Instance.online && reelset.currentPaylineMatches != null)
        {
            reelset.ProcessCurrentMatches();

            if (reelset.currentPaylineMatches.scatters != null)
            {
                ProcessScatters(reelset, reelset.currentPaylineMatches.scatters);
            }
        }
        else
        {
            reelset.CheckValidPaylines();
        }

        if (PMSharedData.gameTypeSS)
        {
            // SS games have nothing to report, so the spin is registered at once.
            SpinRegistered(reelset);
        }
        else
        {
            currentWin = UpdateWins(reelset);
            
            AwardFreeGames(reelset, ScatterCount(reelset));

            // Non-SS wins are computed locally first, then reported; SpinRegistered runs as the
            // callback once the server answers, or at once when there is no network.
            if (PMNetwork.Instance)
            {
                StartCoroutine(PMNetwork.Instance.RegisterSpinData(currentWin, reelset, late, !ignoreWins, SpinRegistered));
            }
            else
            {
                SpinRegistered(reelset);
            }
        }

        if (PMNetwork.Instance)
        {
            // Re-enables network ticking, which `OnSpin` disabled, and stamps the request time.
            PMNetwork.Instance.canTick = true;
            PMNetworkCore.lastRequest = System.DateTime.Now.Ticks;
        }
    }

    /// <summary>
    /// Online, wins are determined as soon as the outcome is placed, before the reels stop; offline
    /// waits for `SpinCompleted`.
    /// </summary>
    public override void OnOutcomeSet(Reelset reelset)
    {
        base.OnOutcomeSet(reelset);

        if (PMNetwork.Instance && PMNetwork.Instance.online)
        {
            // Guess wins till balance is updated from server.
        
            DetermineWins(reelset, true);
        }
    }

    /// <summary>
    /// Started by name so that `AwardFreeGames` can cancel it with `StopCoroutine`.
    /// </summary>
    private IEnumerator RemoveExtraGames(float delay)
    {
        yield return new WaitForSeconds(delay);

        PMComponent.GetInstance<FreeGamesLabel>().extraGames = 0;
    }

    /// <summary>
    /// Offline, wins are determined only here at spin end; online they were already determined when
    /// the outcome was set, with a non-SS game's free games, so only an SS game's are awarded.
    /// </summary>
    protected virtual void SpinCompleted(Reelset reelset)
    {
        if (!PMNetwork.Instance || !PMNetwork.Instance.online)
        {
            DetermineWins(reelset, false);
        }
        else if (PMSharedData.gameTypeSS)
        {
            AwardFreeGames(reelset, ScatterCount(reelset));
        }

        // Shows the free games label again after `DetermineWins` hid it.
        PMCore.SetFreeGamesLabelState(true);

        // Paylines are processed before `reelset.currentWin` is read for SS games.
        reelset.ProcessPaylines();

        if (PMSharedData.gameTypeSS)
        {
            currentWin = reelset.currentWin;
        }

        // For non-SS games this removes from the pending win the amount `UpdateWins` added, now
        // that it is credited.
        RegisterWin(reelset, currentWin, true);

        if (PMSharedData.gameTypeSS)
        {
            PMSharedData.playerBalance.UpdateListeners();
        }

        if (PMSharedData.lastSpinType == "free")
        {
            // After a free spin, the extra games count is cleared two seconds later unless a new
            // award cancels it first.
            StartCoroutine("RemoveExtraGames", 2.0f);
        }

        AnimatePaylines(reelset);

        // Check win streak

        if (PMSharedData.lastSpinType == "normal" && currentWin > 0)
        {
            // Only normal spins extend the streak; free spins reset it.
            winsInARow++;
        }
        else
        {
            winsInARow = 0;
        }

        // Check if any awards are triggered.

        CheckAwards(reelset);

        // Try to process next spin if any are queued.

        PMComponent.GetInstance<GameplayType>(true).TryProcessSpin();
    }

    /// <summary>
    /// Called once per reel; only reel 0 stops the payline animation, so this happens once per
    /// spin.
    /// </summary>
    public override void OnSpinStart(Reelset reelset, int reelID)
    {
        base.OnSpinStart(reelset, reelID);

        PMComponent.GetInstance<GameplayType>(true).SpinStarted();

        if (reelID == 0)
        {
            PaylineAnimator animator = gameObject.GetComponent<PaylineAnimator>();
            if (animator != null)
            {
                animator.StopPaylineAnimation();
            }
        }
    }

    /// <summary>
    /// Counters and the gameplay are updated before the spin's wins are processed.
    /// </summary>
    public override void OnSpinEnd(Reelset reelset)
    {
        PMSharedData.totalSpins++;
        PMSharedData.totalGameSpins++;

        PMComponent.GetInstance<GameplayType>(true).SpinEnded();

        SpinCompleted(reelset);
    }

    /// <summary>
    /// Each auto award string has "symbol" and "count" items; it is queued when the symbol's name
    /// matches and at least count instances landed, e.g. count 3 and 4 instances queues it.
    /// </summary>
    public override bool ProcessPaylineSymbol(ReelsetPaylines reelset, int symbolID, int instances)
    {
        if (PMAward.autoAwards != null)
        {
            foreach (string autoAward in PMAward.autoAwards)
            {
                if (PMStrings.itemValueFromKey(autoAward, "symbol") == reelset.symbols.GetSymbolData(symbolID).name
                    && instances >= int.Parse(PMStrings.itemValueFromKey(autoAward, "count")))
                {
                    PMAward.QueueAward(autoAward);
                }
            }
        }

        return base.ProcessPaylineSymbol(reelset, symbolID, instances);
    }

    /// <summary>
    /// Plays the respin sound only if one is assigned.
    /// </summary>
    protected virtual void OnRespin(Reelset reelset)
    {
        if (respinSound)
        {
            PMMusicSource.instance.PlayOneShot(respinSound);
        }
    }

    /// <summary>
    /// Extra spin count depends on spin type, and 0 disables respins; a respin starts when at most
    /// one scatter is missing and enough reels still spin to supply the rest, e.g. 3 needed, 2
    /// found, 1 spinning gives 2 ≥ 2 and 1 ≥ 1.
    /// </summary>
    protected virtual void HandleScatters(Reelset reelset, int reelID, int scattersFound, int reelsSpinning)
    {
        int extra = PMSharedData.lastSpinType == "free" ? extraSpinFeature : extraSpin;
        if (extra == 0)
        {
            return;
        }

        int scattersNeeded = ScattersNeeded();

        if (reelset.canRespin && scattersFound >= (scattersNeeded - 1) && reelsSpinning >= (scattersNeeded - scattersFound))
        {
            bool spinning = false;
            // Every reel still spinning gets the extra spins, and the respin sound plays only if
            // at least one did.
            for (int i = 0; i < reelset.ReelsCount; i++)
            {
                if (reelset.GetSpinState(i) == ReelsetTypes.eSpinState.SpinState_Spin)
                {
                    reelset.Spin(i, extra, false, true);
                    spinning = true;
                }
            }

            if (spinning)
            {
                OnRespin(reelset);
            }
        }
    }

    /// <summary>
    /// Counts free-awarding scatters visible on stopped reels, then lets `HandleScatters` decide on
    /// a respin; e.g. 5 reels with 3 stopped leaves `reelsSpinning` at 2.
    /// </summary>
    public override void OnReelLand(Reelset reelset, int reelID)
    {
        base.OnReelLand(reelset, reelID);

        int scattersLanded = 0;

        // Counts down over landed reels, so it ends as the number of reels still spinning.
        int reelsSpinning = reelset.ReelsCount;

        for (int reel = 0; reel < reelset.ReelsCount; reel++)
        {
            if (reelset.GetSpinState(reel) == ReelsetTypes.eSpinState.SpinState_Spin)
            {
                continue;
            }
		
            reelsSpinning--;

            for (int i = 0; i < reelset.GetVisibleSymbols(reel); i++)
            {
                SymbolData data = reelset.symbols.GetSymbolData(reelset.GetSymbolID(reel, i));

                if (data.scatter && data.awardFree)
                {
                    scattersLanded++;
                }
            }
        }

        HandleScatters(reelset, reelID, scattersLanded, reelsSpinning);
    }

    protected virtual void CheckAwards(Reelset reelset)
    {
    }

    public virtual float GetCurrentWin()
    {
        return currentWin;
    }
}
