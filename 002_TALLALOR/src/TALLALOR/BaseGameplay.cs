/*
 * Switches the game between normal play and two bonus modes, and shows symbol substitutions at the
 * end of spins. BaseGameplay enters a feature or Sugar Frenzy in one of two ways. It can ask the
 * network to add the mode and re-enter its own Initialize method once the callback sets
 * forceFeature. Or it resumes a mode that is already under way, with a dialog, BlockModal and
 * state checks registered on the spin reelset while the intro shows. The two event handlers hold a
 * reelset's spin completion in a coroutine: each marks itself ready and waits for all active
 * reelsets, plays the trigger display, places the network's substitutions, then calls
 * SpinCompleted again with convertSubs cleared. Handlers of one closed generic type coordinate
 * through static fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TALLALOR
{
    public class BaseGameplay<Screens, GameNetwork> : DefaultGameplay<Screens>
        where Screens : PMBaseScreens
        where GameNetwork : BaseGameNetwork
    {
        /// <summary>
        /// normalPlayObjects are shown only outside a feature and featureObjects only inside one;
        /// SetObjectsState switches the two lists in opposite directions.
        /// </summary>
        public List<GameObject> normalPlayObjects = new List<GameObject>();
        public List<GameObject> featureObjects = new List<GameObject>();

        //WIN MUSIC
        public List<AudioClip> winMusic = new List<AudioClip>();
        /// <summary>
        /// Resolved into winMusic in Awake and appended after any clips already assigned there.
        /// </summary>
        public List<PMPlaySoundRef> winMusicRefs = new List<PMPlaySoundRef>();

        /// <summary>
        /// Set by the network callback just before InitializeFeature or InitializeSugarFrenzy calls
        /// itself again, and cleared at once on entry, so the re-entry takes the start branch
        /// exactly once and later calls take the normal branches. Both bonus modes share this one
        /// flag.
        /// </summary>
        protected bool forceFeature = false;

        //INIT
        protected override void Awake()
        {
            base.Awake();

            // Each ref is turned into its clip in list order, after the base setup has run.
            foreach (PMPlaySoundRef sound in winMusicRefs)
            {
                winMusic.Add(sound.GetSound());
            }
        }

        /// <summary>
        /// Example: true shows every feature object and hides every normal-play object, and false
        /// does the reverse. Null entries in either list are skipped, and the parameter itself is
        /// inverted between the two loops.
        /// </summary>
        public virtual void SetObjectsState(bool newState)
        {
            foreach (GameObject featureObject in featureObjects)
            {
                if (featureObject != null)
                {
                    featureObject.SetActive(newState);
                }
            }

            newState = !newState;

            foreach(GameObject normalPlayObject in normalPlayObjects)
            {
                if(normalPlayObject != null)
                {
                    normalPlayObject.SetActive(newState);
                }
            }
        }

        /// <summary>
        /// State check registered with the spin reelset: true while any feature dialog instance
        /// exists.
        /// </summary>
        private bool CheckFeatureDialog()
        {
            return PMComponent.InstanceExists<PMFeatureDialog>();
        }

        protected void AddFeatureDialog()
        {
            // With no dialog prefab set on the screens, nothing is shown and no check is
            // registered.
            if (!gameScreens.featureDialog)
            {
                return;
            }

            // A dialog that allows transitions is brought in by a fade; otherwise it is created
            // directly.
            if (gameScreens.featureDialog.canUseTransition)
            {
                PMTransition.CreateTransition<PMFadeTransition, PMFeatureDialog>(gameScreens.featureDialog);
            }
            else
            {
                PMComponent.GetInstance<PMFeatureDialog>(gameScreens.featureDialog);
            }

            // The check follows the dialog's existence, so it turns false once StartFeature
            // releases the dialog.
            PMComponent.GetInstance<BaseSpinReelset>(true, false).RegisterStateUpdater(CheckFeatureDialog, true);
        }

        /// <summary>
        /// Path for a feature that is already running when the game initializes without a trigger.
        /// There is no dialog or fade: labels, objects and the first active reelset's strips switch
        /// at once, and the spin is queued through ExecutePendingModal.
        /// </summary>
        protected virtual void ResumeFeature()
        {
            SetLabelContent(true);

            SetObjectsState(true);

            // Only the first entry of GetAllActiveReelsets gets the feature strips, and
            // ApplyReelIDs follows the assignment so the new IDs are applied now.
            PMSharedData.GetAllActiveReelsets().ElementAt(0).reelIDs = BaseGameNetwork.nextReelIDs;
            PMSharedData.GetAllActiveReelsets().ElementAt(0).ApplyReelIDs();

            ExecutePendingModal(() => {
                PMComponent.GetInstance<BaseSpinReelset>(true, false).Spin();
            });
        }

        /// <summary>
        /// Yields one frame at a time while the transition that brings the dialog in runs (the
        /// dialog only exists once it has captured the screen), then until the dialog is gone or
        /// reports done; ends at once if no dialog comes.
        /// </summary>
        private IEnumerator WaitForFeatureDialog()
        {
            while (PMComponent.InstanceExists<PMTransition>() || (PMComponent.InstanceExists<PMFeatureDialog>() && !PMComponent.GetInstance<PMFeatureDialog>(true, false).done))
            {
                yield return 0;
            }
        }

        /// <summary>
        /// Path for a triggered feature that the server already holds (unfinishedFeature set).
        /// Labels stay in normal mode, the dialog is shown, and StartFeature runs only after
        /// WaitForFeatureDialog ends.
        /// </summary>
        protected virtual void ResumeFeatureFromStart()
        {
            SetLabelContent(false);

            AddFeatureDialog();

            // Set together with the CheckBlockModal state updater; StartFeature clears it once its
            // fade completes.
            BlockModal = true;

            PMComponent.GetInstance<BaseSpinReelset>(true, false).RegisterStateUpdater(CheckBlockModal, true);

            StartCoroutine(ExecutePending(WaitForFeatureDialog, delegate () {
                StartFeature();
            }));
        }

        /// <summary>
        /// Switches into the feature behind an opaque fade. The first delegate releases the dialog
        /// and swaps labels, objects and reel strips. The completion callback then clears
        /// BlockModal and activates and spins the reelset, so the first feature spin comes only
        /// after the transition is done.
        /// </summary>
        protected virtual void StartFeature()
        {
            PMFadeTransition transition = PMTransition.CreateTransition<PMFadeTransition>(delegate()
            {
                PMComponent.ReleaseInstance<PMFeatureDialog>();

                SetLabelContent(true);

                SetObjectsState(true);

                PMSharedData.GetAllActiveReelsets().ElementAt(0).reelIDs = BaseGameNetwork.nextReelIDs;
                PMSharedData.GetAllActiveReelsets().ElementAt(0).ApplyReelIDs();
            });
            transition.onTransitionCompleted = delegate()
            {
                BlockModal = false;

                PMComponent.GetInstance<BaseSpinReelset>(true, false).Activate();
                PMComponent.GetInstance<BaseSpinReelset>(true, false).Spin();
            };
            transition.opaque = true;
        }

        protected virtual void BeforeInitFeature() { }
        /// <summary>
        /// There are three paths. A fresh trigger with no unfinished feature on the server shows
        /// the dialog, records the spin ID and asks the network to add the feature; its callback
        /// sets forceFeature and calls back in, which runs BeforeInitFeature, the base setup and
        /// StartFeature. A trigger the server already knows goes to ResumeFeatureFromStart. A call
        /// without a trigger resumes the feature directly.
        /// </summary>
        protected override void InitializeFeature(bool initFeature)
        {
            if(forceFeature)
            {
                // Cleared before anything else so the nested work cannot come back into this
                // branch.
                forceFeature = false;

                BeforeInitFeature();

                base.InitializeFeature(initFeature);

                StartFeature();
            }
            else
            {
                if (initFeature && (PMNetworkGame.unfinishedFeature == null))
                {
                    AddFeatureDialog();

                    BlockModal = true;
                    PMComponent.GetInstance<BaseSpinReelset>(true, false).RegisterStateUpdater(CheckBlockModal, true);
                    // Stores the current spin ID as the feature's spin before the network request
                    // starts.
                    BaseGameNetwork.featureSpinID = PMSharedData.spinID;
                    // On this path base.InitializeFeature is not called here; it runs only when
                    // the callback re-enters through the forceFeature branch.
                    StartCoroutine((PMNetwork.Instance as GameNetwork).AddFeature(() =>
                    {
                        forceFeature = true;

                        InitializeFeature(initFeature);
                    }));
                }
                else
                {
                    base.InitializeFeature(initFeature);

                    if (initFeature)
                    {
                        ResumeFeatureFromStart();
                    }
                    else
                    {
                        //Resume feature
                        ResumeFeature();
                    }
                }
            }
        }

        /// <summary>
        /// Leaves the feature behind an opaque fade: releases a Sugar Frenzy screen and its reelset,
        /// putting the others back in play, restores normal objects, runs the base teardown and loads
        /// the next reel strips while the screen is covered. ApplyReelIDs is not called here.
        /// </summary>
        public override void DeactivateFeature()
        {
            PMFadeTransition transition = PMTransition.CreateTransition<PMFadeTransition>(delegate()
            {
                // The result is tested with Unity's bool check; with no Sugar Frenzy screen the
                // block is skipped and only the normal teardown runs.
                TALLALOR.SugarFrenzySS.SugarFrenzyFeature sugarFrenzy = PMComponent.GetInstance<TALLALOR.SugarFrenzySS.SugarFrenzyFeature>(false);
                if (sugarFrenzy)
                {
                    // Removed before the loop so its reelset is not made active again along with
                    // the others.
                    reelsets.Remove(sugarFrenzy.mainReelset);
                    foreach (Reelset reelset in reelsets)
                        reelset.IsInactive = false;
                    sugarFrenzy.Release();
                }

                SetObjectsState(false);

                base.DeactivateFeature();

                PMSharedData.GetAllActiveReelsets().ElementAt(0).reelIDs = BaseGameNetwork.nextReelIDs;
            });
            transition.opaque = true;
        }

        /// <summary>
        /// Inverse of CheckFeatureDialog: true once the intro no longer exists.
        /// </summary>
        private bool CheckSugarFrenzyDialog()
        {
            return !PMComponent.InstanceExists<TALLALOR.SugarFrenzySS.SugarFrenzyIntro>();
        }

        /// <summary>
        /// Unlike AddFeatureDialog, the intro is created directly, with no transition option;
        /// nothing happens when no intro prefab is set.
        /// </summary>
        protected void AddSugarFrenzy()
        {
            if (!gameScreens.sugarFrenzyIntro)
            {
                return;
            }

            PMComponent.GetInstance<TALLALOR.SugarFrenzySS.SugarFrenzyIntro>(gameScreens.sugarFrenzyIntro);

            PMComponent.GetInstance<BaseSpinReelset>(true, false).RegisterStateUpdater(CheckSugarFrenzyDialog, true);
        }

        /// <summary>
        /// Resume path without a trigger. The instantiator component is looked up by name and cast
        /// to ISugarFrenzyInstantiator to build the feature screen, then the spin is queued through
        /// ExecutePendingModal.
        /// </summary>
        protected virtual void ResumeSugarFrenzy()
        {
            (PMComponent.GetInstance("SugarFrenzyInstantiator") as TALLALOR.SugarFrenzySS.ISugarFrenzyInstantiator).InstantiateSugarFrenzy();

            ExecutePendingModal(() => {
                PMComponent.GetInstance<BaseSpinReelset>(true, false).Spin();
            });
        }

        /// <summary>
        /// Waits only on the intro's existence; unlike WaitForFeatureDialog it checks no transition
        /// and no done flag.
        /// </summary>
        private IEnumerator WaitForSugarFrenzyIntro()
        {
            while (PMComponent.InstanceExists<TALLALOR.SugarFrenzySS.SugarFrenzyIntro>())
            {
                yield return 0;
            }
        }

        /// <summary>
        /// Sugar Frenzy counterpart of ResumeFeatureFromStart; here StartSugarFrenzy clears
        /// BlockModal itself rather than in a fade callback.
        /// </summary>
        protected virtual void ResumeSugarFrenzyFromStart()
        {
            AddSugarFrenzy();

            BlockModal = true;

            PMComponent.GetInstance<BaseSpinReelset>(true, false).RegisterStateUpdater(CheckBlockModal, true);

            StartCoroutine(ExecutePending(WaitForSugarFrenzyIntro, delegate () {
                StartSugarFrenzy();
            }));
        }

        /// <summary>
        /// Starts at once without a fade, unlike StartFeature; the intro is released first so it
        /// does not stay over the new content, and the reelsets so far stay out of its spins. The
        /// feature screen spins its reels itself.
        /// </summary>
        protected virtual void StartSugarFrenzy()
        {
            PMComponent.ReleaseInstance<TALLALOR.SugarFrenzySS.SugarFrenzyIntro>();
            foreach (Reelset reelset in reelsets)
                reelset.IsInactive = true;
            (PMComponent.GetInstance("SugarFrenzyInstantiator") as TALLALOR.SugarFrenzySS.ISugarFrenzyInstantiator).InstantiateSugarFrenzy();

            BlockModal = false;
            PMComponent.GetInstance<BaseSpinReelset>(true, false).Activate();
        }

        protected virtual void BeforeInitSugarFrenzy() { }
        /// <summary>
        /// Same three paths as InitializeFeature, gated on unfinishedSugarFrenzy and using
        /// AddSugarFrenzyFeature, and sharing the forceFeature flag with it.
        /// </summary>
        protected override void InitializeSugarFrenzy(bool initFeature)
        {
            if (forceFeature)
            {
                forceFeature = false;

                BeforeInitSugarFrenzy();

                base.InitializeSugarFrenzy(initFeature);

                StartSugarFrenzy();
            }
            else
            {
                if (initFeature && (PMNetworkGame.unfinishedSugarFrenzy == null))
                {
                    AddSugarFrenzy();

                    BlockModal = true;
                    PMComponent.GetInstance<BaseSpinReelset>(true, false).RegisterStateUpdater(CheckBlockModal, true);
                    BaseGameNetwork.featureSpinID = PMSharedData.spinID;
                    StartCoroutine((PMNetwork.Instance as GameNetwork).AddSugarFrenzyFeature(() =>
                    {
                        forceFeature = true;

                        InitializeSugarFrenzy(initFeature);
                    }));
                }
                else
                {
                    base.InitializeSugarFrenzy(initFeature);

                    if (initFeature)
                    {
                        ResumeSugarFrenzyFromStart();
                    }
                    else
                    {
                        //Resume feature
                        ResumeSugarFrenzy();
                    }
                }
            }
        }
    }

    /// <summary>
    /// When the network holds substitutions for this reelset, this handler holds the end of its
    /// spin to show sweet-zone trigger symbols and sounds, then places the substitutions. A handler
    /// with sweetZoneReelset set does the display and the sound; one without it waits on the shared
    /// static sound state instead.
    /// </summary>
    public class SweetZoneEventHandler<GameplayType, Screens, GameNetwork> : BaseEventHandler<GameplayType, Screens, GameNetwork>
        where GameplayType : BaseGameplay<Screens, GameNetwork>
        where Screens : PMBaseScreens
        where GameNetwork : SubsGameNetwork
    {
        public Reelset sweetZoneReelset;

        /// <summary>
        /// Prefix of the sweet-zone symbol names: with 3, a trigger gives "3x1", "3x3" or "3x5".
        /// </summary>
        public int sweetZoneSize = 3;

        /// <summary>
        /// Symbol name looked up on the spinning reelset to find the trigger symbols.
        /// </summary>
        public string sweetZoneTrigger = "NONE";

        public AudioClip sweetZoneSound;

        public AudioClip superSweetSound;

        /// <summary>
        /// Set in OnOutcomeSet when substitutions exist; SpinCompleted then runs ConvertSubs, which
        /// clears the flag before calling SpinCompleted again.
        /// </summary>
        protected bool convertSubs = false;

        /// <summary>
        /// Returned by ReadyToProcess. It is false from reel 0's spin start until this handler
        /// reaches the end of its spin.
        /// </summary>
        private bool readyToProcess = false;

        /// <summary>
        /// Static fields are shared by every handler of the same closed generic type. The handler
        /// with sweetZoneReelset publishes its sound length here, and the others read it in
        /// ConvertSubs.
        /// </summary>
        private static float triggerSoundLength = 0;
        private static bool triggerSoundPlayed = false;

        public override void OnSpinStart(Reelset reelset, int reelID)
        {
            base.OnSpinStart(reelset, reelID);

            // Reel 0's start resets the handler once per spin.
            if (reelID == 0)
            {
                readyToProcess = false;
                GameNetwork network = PMNetwork.Instance as GameNetwork;
                // A missing key in gameSubs counts as no substitutions.
                List<SubsGameNetwork.SubTriple> subs = network.gameSubs.ContainsKey(reelset.multiReelsetIndex) ? network.gameSubs[reelset.multiReelsetIndex] : null;
                if ((subs != null) && (subs.Count > 0))
                {
                    reelset.currentReelIDs = null;
                }
            }
        }

        public override void OnOutcomeSet(Reelset reelset)
        {
            GameNetwork network = PMNetwork.Instance as GameNetwork;
            List<SubsGameNetwork.SubTriple> subs = network.gameSubs.ContainsKey(reelset.multiReelsetIndex) ? network.gameSubs[reelset.multiReelsetIndex] : null;
            if ((subs != null) && (subs.Count > 0))
            {
                convertSubs = true;

                // Reset so that handlers without a sweet-zone reelset wait in ConvertSubs until
                // this spin's sound has been chosen.
                triggerSoundPlayed = false;
            }

            base.OnOutcomeSet(reelset);
        }

        /// <summary>
        /// Counts trigger symbols in row 1 across all reels. Exactly one plays sweetZoneSound and
        /// exactly two play superSweetSound; zero, or three and more, play nothing and leave the
        /// length at 0. The flag is set either way, then the coroutine waits for a frame end plus
        /// the sound's length.
        /// </summary>
        private IEnumerator PlayTriggerSounds(Reelset reelset)
        {
            int triggerID = reelset.symbols.GetSymbolID(sweetZoneTrigger);

            int centerTriggers = 0;

            triggerSoundLength = 0;

            for (int i = 0; i < reelset.ReelsCount; i++)
            {
                if (reelset.GetSymbolID(i, 1) == triggerID)
                {
                    centerTriggers++;
                }
            }

            switch (centerTriggers)
            {
                case 1:
                    if (sweetZoneSound != null)
                    {
                        triggerSoundLength = sweetZoneSound.length;

                        PMMusicSource.instance.PlayOneShot(sweetZoneSound, 1);
                    }
                    break;
                case 2:
                    if (superSweetSound != null)
                    {
                        triggerSoundLength = superSweetSound.length;

                        PMMusicSource.instance.PlayOneShot(superSweetSound, 1);
                    }
                    break;
            }

            triggerSoundPlayed = true;

            yield return new WaitForEndOfFrame();

            yield return new WaitForSeconds(triggerSoundLength);
        }

        /// <summary>
        /// Fills the sweet-zone reelset from the trigger positions. A trigger in row 0 or 2 of reel
        /// i puts "{size}x1" at (i, 1) and animates it; one in row 1 puts "{size}x3" there without
        /// animating and counts it. Example, size 3, centre triggers on reels 1 and 3: both get
        /// "3x3", then the count of 2 puts "3x5" on reel 1, empties reel 3 and animates "3x5".
        /// </summary>
        private void ActivateTriggers(Reelset reelset)
        {
            int triggerID = reelset.symbols.GetSymbolID(sweetZoneTrigger);

            int centerTriggers = 0;

            for (int i = 0; i < reelset.ReelsCount; i++)
            {
                for (int j = 0; j < reelset.GetVisibleSymbols(i); j++)
                {
                    if (reelset.GetSymbolID(i, j) == triggerID)
                    {
                        switch (j)
                        {
                            case 0:
                            case 2:
                                int sweetZoneSymbol = sweetZoneReelset.symbols.GetSymbolID(sweetZoneSize + "x1");

                                sweetZoneReelset.SetReelItem(i, 1, sweetZoneSymbol);
                                sweetZoneReelset.AnimateSymbol(sweetZoneSymbol);

                                break;
                            case 1:
                                int superSweetZoneSymbol = sweetZoneReelset.symbols.GetSymbolID(sweetZoneSize + "x3");

                                sweetZoneReelset.SetReelItem(i, 1, superSweetZoneSymbol);

                                centerTriggers++;

                                break;

                        }
                    }
                }
            }

            // With one centre trigger, its "x3" symbol is animated here, after the loop; with
            // zero, or three and more, nothing further is animated.
            switch(centerTriggers)
            {
                case 1:
                    int superSweetZoneSymbol = sweetZoneReelset.symbols.GetSymbolID(sweetZoneSize + "x3");

                    sweetZoneReelset.AnimateSymbol(superSweetZoneSymbol);
                    break;

                case 2:
                    int megaSweetZoneSymbol = sweetZoneReelset.symbols.GetSymbolID(sweetZoneSize + "x5");

                    // Reels 1 and 3 are fixed indices, so the combined symbol sits on reel 1
                    // whichever reels held the triggers.
                    sweetZoneReelset.SetReelItem(1, 1, megaSweetZoneSymbol);
                    sweetZoneReelset.SetReelItem(3, 1, sweetZoneReelset.symbols.GetSymbolID("EMPTY"));
                    sweetZoneReelset.AnimateSymbol(megaSweetZoneSymbol);
                    break;
            }
        }

        /// <summary>
        /// Empties every visible cell and resets the animation sounds, undoing ActivateTriggers
        /// after the substitutions are placed.
        /// </summary>
        protected void ClearSweetZone()
        {
            int emptyID = sweetZoneReelset.symbols.GetSymbolID("EMPTY");

            for (int i = 0; i < sweetZoneReelset.ReelsCount; i++)
            {
                for (int j = 0; j < sweetZoneReelset.GetVisibleSymbols(i); j++)
                {
                    sweetZoneReelset.SetReelItem(i, j, emptyID);
                }
            }

            sweetZoneReelset.ResetAnimationSounds();
        }

        /// <summary>
        /// Empties the trigger cells on the spinning reelset once their sweet-zone symbols are
        /// shown, ahead of PlaceSubs.
        /// </summary>
        private void RemoveTriggers(Reelset reelset)
        {
            int triggerID = reelset.symbols.GetSymbolID(sweetZoneTrigger);

            int emptyID = reelset.symbols.GetSymbolID("EMPTY");

            for (int i = 0; i < reelset.ReelsCount; i++)
            {
                for (int j = 0; j < reelset.GetVisibleSymbols(i); j++)
                {
                    if (reelset.GetSymbolID(i, j) == triggerID)
                    {
                        reelset.SetReelItem(i, j, emptyID);
                    }
                }
            }
        }

        /// <summary>
        /// Sets each substitution whose symbol exists on this reelset as a target item, then
        /// rebuilds overlays; names the reelset does not know (ID below 0) are skipped.
        /// </summary>
        private void PlaceSubs(Reelset reelset)
        {
            GameNetwork network = PMNetwork.Instance as GameNetwork;
            List<SubsGameNetwork.SubTriple> subs = network.gameSubs.ContainsKey(reelset.multiReelsetIndex) ? network.gameSubs[reelset.multiReelsetIndex] : null;
            foreach (SubsGameNetwork.SubTriple sub in subs)
            {
                int subID = reelset.symbols.GetSymbolID(sub.symbol);
                if (subID >= 0)
                {
                    reelset.SetTargetReelItem(sub.reel, sub.pos, subID, true);
                }
            }

            reelset.PopulateWithOverlays();
        }

        public override bool ReadyToProcess()
        {
            return readyToProcess;
        }

        /// <summary>
        /// True only when the ReelsetEventHandler of each active reelset reports ready.
        /// </summary>
        private bool AllReelsetsReady()
        {
            List<Reelset> reelsets = PMSharedData.GetAllActiveReelsets();

            foreach(Reelset reelset in reelsets)
            {
                if(!reelset.GetComponent<ReelsetEventHandler>().ReadyToProcess())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Runs from SpinCompleted while convertSubs is set. It marks this handler ready first so
        /// that other handlers waiting in this same loop can see it, then waits for all of them, so
        /// every reelset starts its conversion in the same frame.
        /// </summary>
        protected IEnumerator ConvertSubs(Reelset reelset)
        {
            readyToProcess = true;
            while (!AllReelsetsReady())
            {
                yield return 0;
            }

            yield return new WaitForSeconds(0.2f);

            if (sweetZoneReelset)
            {
                yield return StartCoroutine(PlayTriggerSounds(reelset));

                ActivateTriggers(reelset);

                RemoveTriggers(reelset);
            }
            else
            {
                // A handler without a sweet-zone reelset waits for the shared flag, then for the
                // same frame end and sound length, so its substitutions land in step with the
                // handler playing the sound.
                while (!triggerSoundPlayed)
                {
                    yield return 0;
                }

                yield return new WaitForEndOfFrame();

                yield return new WaitForSeconds(triggerSoundLength);
            }

            yield return new WaitForSeconds(1);

            yield return new WaitForEndOfFrame();

            PlaceSubs(reelset);

            yield return new WaitForSeconds(1);

            if (sweetZoneReelset)
            {
                ClearSweetZone();
            }

            // Cleared before the call so SpinCompleted takes its else branch and finishes the spin
            // through the base class.
            convertSubs = false;
            SpinCompleted(reelset);
        }

        protected override void SpinCompleted(Reelset reelset)
        {
            if(convertSubs)
            {
                StartCoroutine(ConvertSubs(reelset));
            }
            else
            {
                // A reelset with nothing to convert is ready once its spin is over, and the
                // sweet-zone one plays no trigger sound, so reelsets that are converting do not wait
                // for it.
                readyToProcess = true;
                if (sweetZoneReelset)
                {
                    triggerSoundLength = 0;
                    triggerSoundPlayed = true;
                }
                base.SpinCompleted(reelset);
            }
        }
    }

    /// <summary>
    /// Empties roseSubs and gameSubs, so the base StartFeature runs with both substitution tables
    /// empty.
    /// </summary>
    public class WhopperGameplay<Screens, GameNetwork> : BaseGameplay<Screens, GameNetwork>
        where Screens : PMBaseScreens
        where GameNetwork : WhopperGameNetwork
    {
        protected override void StartFeature()
        {
            GameNetwork network = PMNetwork.Instance as GameNetwork;
            network.roseSubs.Clear();
            network.gameSubs.Clear();
            base.StartFeature();
        }
    }

    /// <summary>
    /// Handles substitutions together with a whopper reelset. In free games it restores cash roses
    /// and sticky symbols as permanent symbols, sets cash-rose target symbols, and treats fully
    /// substituted reels from reel 2 on as triggers. At spin end it animates, shows a combined
    /// whopper symbol, places the substitutions and clears the whopper reelset.
    /// </summary>
    public class WhopperReelsEventHandler<GameplayType, Screens, GameNetwork> : BaseEventHandler<GameplayType, Screens, GameNetwork>
        where GameplayType : BaseGameplay<Screens, GameNetwork>
        where Screens : PMBaseScreens
        where GameNetwork : WhopperGameNetwork
    {
        public Reelset whopperReelset;

        /// <summary>
        /// Prefix of the whopper symbol name built in ActivateTriggers.
        /// </summary>
        public int whopperSize = 4;

        /// <summary>
        /// Extra wait in ConvertSubs, in seconds, used when any conversion animation started.
        /// </summary>
        public float conversionTime = 1.7f;

        /// <summary>
        /// Prefix of the cash-rose target names: "Ce" and a substitution symbol S give "Ce_S".
        /// </summary>
        public string cashRoseSymbol = "Ce";

        /// <summary>
        /// Substitution symbols that are stored as permanent symbols during free games.
        /// </summary>
        public List<string> stickySymbols = new List<string>();

        protected bool convertSubs = false;

        /// <summary>
        /// Returned by ReadyToProcess; false from reel 0's spin start until ConvertSubs begins.
        /// </summary>
        public bool readyToProcess = false;

        /// <summary>
        /// Name of the last cash-rose target set in OnOutcomeSet; null when none was set this spin.
        /// </summary>
        private string cashRoseTarget = null;

        /// <summary>
        /// Sets each rose from roseSubs whose symbol exists and stores it as a permanent symbol,
        /// which OnOutcomeSet later restores through PlacePermanentSymbols.
        /// </summary>
        private void PlaceCashRoses(Reelset reelset)
        {
            GameNetwork network = PMNetwork.Instance as GameNetwork;
            List<SubsGameNetwork.SubTriple> cashRoses = network.roseSubs.ContainsKey(reelset.multiReelsetIndex) ? network.roseSubs[reelset.multiReelsetIndex] : null;
            if ((cashRoses != null) && (cashRoses.Count > 0))
            {
                foreach (SubsGameNetwork.SubTriple rose in cashRoses)
                {
                    int roseID = reelset.symbols.GetSymbolID(rose.symbol);
                    if (roseID >= 0)
                    {
                        reelset.SetReelItem(rose.reel, rose.pos, roseID);
                        reelset.StorePermanentSymbol(rose.reel, rose.pos, false, true);
                    }
                }
            }
        }

        /// <summary>
        /// Stores as permanent only the substitutions whose symbol is in stickySymbols, and returns
        /// at once when that list is empty.
        /// </summary>
        protected virtual void PlaceStickySymbols(Reelset reelset)
        {
            if(stickySymbols.Count == 0)
            {
                return;
            }

            GameNetwork network = PMNetwork.Instance as GameNetwork;
            List<SubsGameNetwork.SubTriple> subs = network.gameSubs.ContainsKey(reelset.multiReelsetIndex) ? network.gameSubs[reelset.multiReelsetIndex] : null;
            if ((subs != null) && (subs.Count > 0))
            {
                foreach (SubsGameNetwork.SubTriple sub in subs)
                {
                    if (stickySymbols.Contains(sub.symbol))
                    {
                        int symbolID = reelset.symbols.GetSymbolID(sub.symbol);

                        reelset.SetReelItem(sub.reel, sub.pos, symbolID);
                        reelset.StorePermanentSymbol(sub.reel, sub.pos, false, true);
                    }
                }
            }
        }

        public override void OnSpinStart(Reelset reelset, int reelID)
        {
            base.OnSpinStart(reelset, reelID);

            if (reelID == 0)
            {
                readyToProcess = false;

                // The static conversion flag is reset here by each handler at the start of its
                // reel 0.
                waitForConversion = false;

                cashRoseTarget = null;

                // Every reel from 2 up starts as a trigger reel; this loop gives reels 0 and 1 no
                // key.
                for (int i = 2; i < reelset.ReelsCount; i++)
                {
                    if (triggerReels.ContainsKey(i))
                    {
                        triggerReels[i] = true;
                    }
                    else
                    {
                        triggerReels.Add(i, true);
                    }
                }

                // In free games convertSubs is set at spin start, so OnOutcomeSet takes the
                // cash-rose branch; outside free games it is set only once OnOutcomeSet finds
                // substitutions.
                if (PMSharedData.freeGames > 0)
                {
                    PlaceCashRoses(reelset);

                    PlaceStickySymbols(reelset);

                    convertSubs = true;

                    reelset.currentReelIDs = null;
                }
                else
                {
                    GameNetwork network = PMNetwork.Instance as GameNetwork;
                    List<SubsGameNetwork.SubTriple> subs = network.gameSubs.ContainsKey(reelset.multiReelsetIndex) ? network.gameSubs[reelset.multiReelsetIndex] : null;
                    if ((subs != null) && (subs.Count > 0))
                    {
                        reelset.currentReelIDs = null;
                    }
                }   
            }
        }

        /// <summary>
        /// Shared by all handlers of one closed generic type. It becomes true if any of them
        /// started a conversion animation, so all of them wait conversionTime.
        /// </summary>
        private static bool waitForConversion = false;

        /// <summary>
        /// Maps a reel index to whether that reel takes part in the whopper symbol; shared by
        /// handlers of the same closed generic type.
        /// </summary>
        protected static Dictionary<int, bool> triggerReels = new Dictionary<int, bool>();

        /// <summary>
        /// Hook for subclasses: returning true takes a substitution out of the cash-rose lookup in
        /// OnOutcomeSet. This version handles none.
        /// </summary>
        public virtual bool ProcessSub(Reelset reelset, SubsGameNetwork.SubTriple sub)
        {
            return false;
        }

        /// <summary>
        /// Clears a trigger reel unless it has at least as many substitutions as visible symbols.
        /// Example with 3 visible rows: 3 substitutions on reel 2 keep it true, and 2 on reel 4
        /// make it false. The loop runs over a copy because changing a Dictionary while enumerating
        /// it throws.
        /// </summary>
        protected virtual void DetermineTriggerReels(Reelset reelset)
        {
            int[] subsPerReel = new int[reelset.ReelsCount];

            GameNetwork network = PMNetwork.Instance as GameNetwork;
            List<SubsGameNetwork.SubTriple> subs = network.gameSubs.ContainsKey(reelset.multiReelsetIndex) ? network.gameSubs[reelset.multiReelsetIndex] : null;
            if ((subs != null) && (subs.Count > 0))
            {
                foreach (SubsGameNetwork.SubTriple sub in subs)
                {
                    subsPerReel[sub.reel]++;
                }
            }

            // Check for each reel if it should participate

             foreach (KeyValuePair<int, bool> triggerReel in new Dictionary<int, bool>(triggerReels))
             {
                if (subsPerReel[triggerReel.Key] < reelset.GetVisibleSymbols(triggerReel.Key))
                    {
                        triggerReels[triggerReel.Key] = false;
                    }
             }
        }

        public override void OnOutcomeSet(Reelset reelset)
        {
            if (convertSubs)
            {
                GameNetwork network = PMNetwork.Instance as GameNetwork;
                List<SubsGameNetwork.SubTriple> subs = network.gameSubs.ContainsKey(reelset.multiReelsetIndex) ? network.gameSubs[reelset.multiReelsetIndex] : null;
                if ((subs != null) && (subs.Count > 0))
                { 
                    // Permanent roses and sticky symbols are restored and overlays rebuilt before
                    // the cash-rose targets are set over them.
                    reelset.PlacePermanentSymbols();
                    
                    reelset.PopulateWithOverlays();
                    
                    foreach (SubsGameNetwork.SubTriple sub in subs)
                    {
                        if (!ProcessSub(reelset, sub))
                        {
                            // Only some symbols have a cash-rose form; for example "Ce" and
                            // substitution "S" look up "Ce_S". Substitutions without one are left
                            // for PlaceSubs.
                            int cashRoseID = reelset.symbols.GetSymbolID(cashRoseSymbol + "_" + sub.symbol);
                            if (cashRoseID >= 0)
                            {
                                cashRoseTarget = cashRoseSymbol + "_" + sub.symbol;
                                reelset.SetTargetReelItem(sub.reel, sub.pos, cashRoseID, true);
                            }
                        }
                    }
                }
            }
            else
            {
                // Outside free games only the flag is set here; PlaceSubs places the substitutions
                // later, in ConvertSubs.
                GameNetwork network = PMNetwork.Instance as GameNetwork;
                List<SubsGameNetwork.SubTriple> subs = network.gameSubs.ContainsKey(reelset.multiReelsetIndex) ? network.gameSubs[reelset.multiReelsetIndex] : null;
                if ((subs != null) && (subs.Count > 0))
                {
                    convertSubs = true;
                }
            }

            if(convertSubs)
            {
                DetermineTriggerReels(reelset);
            }

            base.OnOutcomeSet(reelset);
        }

        /// <summary>
        /// Builds the whopper symbol name from triggerReels in enumeration order: "x1" for each
        /// trigger reel and "x0" for each non-trigger reel after the first trigger. Example, size
        /// 4, keys visited 2, 3, 4 holding true, false, true: "4x1x0x1"; holding true, false,
        /// false: "4x1x0x0", trimmed to "4x1". Returns false when no reel triggers, otherwise
        /// AnimateSymbol's result.
        /// </summary>
        private bool ActivateTriggers(Reelset reelset)
        {
            int participatingReels = 0;

            // Starts past the last reel so that any trigger reel lowers it.
            int firstReel = reelset.ReelsCount;

            string symbolName = whopperSize.ToString();

            // Determine a symbol for the whopper reelset based on which reels participate
            foreach (KeyValuePair<int, bool> triggerReel in triggerReels)
            {
                if (triggerReel.Value)
                {
                    symbolName += "x1";

                    firstReel = Math.Min(firstReel, triggerReel.Key);
                }
                else
                {
                    // Non-trigger reels before the first trigger add nothing, so the name begins
                    // at the first trigger reel.
                    if (participatingReels > 0)
                    {
                        symbolName += "x0";
                    }
                }

                participatingReels += triggerReel.Value ? 1 : 0;
            }

            // No conversion?
            if (symbolName == whopperSize.ToString())
                return false;

            // Remove trailing zeros
            while (symbolName.EndsWith("x0"))
            {
                symbolName = symbolName.Substring(0, symbolName.Length - 2);
            }

            // Determine the correct symbol ID and animate it.
            int symbolID = whopperReelset.symbols.GetSymbolID(symbolName);

            // The combined symbol is placed in row 0 of the first trigger reel.
            whopperReelset.SetReelItem(firstReel, 0, symbolID);
            return whopperReelset.AnimateSymbol(symbolID);
        }

        /// <summary>
        /// Empties every visible whopper cell and resets the animation sounds once the
        /// substitutions have landed.
        /// </summary>
        protected void ClearWhopperReelset()
        {
            int emptyID = whopperReelset.symbols.GetSymbolID("EMPTY");

            for (int i = 0; i < whopperReelset.ReelsCount; i++)
            {
                for (int j = 0; j < whopperReelset.GetVisibleSymbols(i); j++)
                {
                    whopperReelset.SetReelItem(i, j, emptyID);
                }
            }

            whopperReelset.ResetAnimationSounds();
        }

        /// <summary>
        /// Sets a target item for each substitution whose symbol this reelset knows, then rebuilds
        /// overlays.
        /// </summary>
        private void PlaceSubs(Reelset reelset)
        {
            GameNetwork network = PMNetwork.Instance as GameNetwork;
            List<SubsGameNetwork.SubTriple> subs = network.gameSubs.ContainsKey(reelset.multiReelsetIndex) ? network.gameSubs[reelset.multiReelsetIndex] : null;
            foreach (SubsGameNetwork.SubTriple sub in subs)
            {
                int subID = reelset.symbols.GetSymbolID(sub.symbol);
                if (subID >= 0)
                {
                    reelset.SetTargetReelItem(sub.reel, sub.pos, subID, true);
                }
            }

            reelset.PopulateWithOverlays();
        }

        /// <summary>
        /// Animates the cash-rose target chosen in OnOutcomeSet, if any; the result tells
        /// ConvertSubs whether to wait.
        /// </summary>
        protected virtual bool AnimateConvertingSymbols(Reelset reelset)
        {
            if (cashRoseTarget != null)
            {
                return reelset.AnimateSymbol(reelset.symbols.GetSymbolID(cashRoseTarget));
            }

            return false;
        }

        public override bool ReadyToProcess()
        {
            return readyToProcess;
        }

        private bool AllReelsetsReady()
        {
            List<Reelset> reelsets = PMSharedData.GetAllActiveReelsets();

            foreach (Reelset reelset in reelsets)
            {
                if (!reelset.GetComponent<ReelsetEventHandler>().ReadyToProcess())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Uses the same readiness handshake as the sweet-zone version. Cash-rose and whopper
        /// animations are ORed into the shared waitForConversion. If any handler of the type
        /// started one, all of them wait conversionTime before placing substitutions and another
        /// 0.2 s after.
        /// </summary>
        protected IEnumerator ConvertSubs(Reelset reelset)
        {
            readyToProcess = true;
            while (!AllReelsetsReady())
            {
                yield return 0;
            }

            yield return new WaitForSeconds(0.2f);

            waitForConversion = AnimateConvertingSymbols(reelset) || waitForConversion;

            yield return new WaitForEndOfFrame();

            if (whopperReelset)
            {
                waitForConversion = ActivateTriggers(reelset) || waitForConversion;
            }

            yield return new WaitForSeconds(0.1f);

            if (waitForConversion)
            {
                yield return new WaitForSeconds(conversionTime);
            }

            yield return new WaitForEndOfFrame();

            PlaceSubs(reelset);
                
            if (waitForConversion)
            {
                yield return new WaitForSeconds(0.2f);
            }

            if (whopperReelset)
            {
                ClearWhopperReelset();
            }

            // Cleared first so that the following SpinCompleted call goes to the base class.
            convertSubs = false;
            SpinCompleted(reelset);
        }


        protected override void SpinCompleted(Reelset reelset)
        {
            if (convertSubs)
            {
                StartCoroutine(ConvertSubs(reelset));
            }
            else
            {
                base.SpinCompleted(reelset);
            }
        }
    }
}
