/*
 * Runs a timed bonus round: Start plays the intro and builds per-round path lists from objects
 * under Game/Paths, and ShowIntro leads to BeginGame, which picks a prize scenario and waits for
 * the player (or a 10-second auto pick) to choose a runner before starting every mover. Movers
 * pull waypoints from GetNextTarget, which walks the path object named after each mover for the
 * chosen round. ProcessCollision turns hits into dot, powerup, fruit and ghost awards, and timed
 * waits through WaitSeconds stop while paused is set. EndGame stops movers once, and DestroyLater
 * shows the results, claims the prize and hands control back to the main game.
 */
using TALLALOR.PacMan;
using JsonFx.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TALLALOR.PacMan
{
    [PMModalComponentAttribute(true)]
	public class PacmanFeature : PMComponent
	{
		/// <summary>
		/// Route progress for one mover: the path object it follows and the index of the waypoint
		/// child it was last sent to.
		/// </summary>
		private class PathInfo
		{
            public GameObject pathData;
            public int nodeID;
		}

		/// <summary>
		/// Jackpot tier for the round; "NONE" turns off jackpot scenarios and payouts, while any
		/// other value must name children under UI/PrizeWon/Jackpots and
		/// UI/Result/stats-Jackpot-Type, and picks a sound only for MINI, MINOR, MAJOR or GRAND.
		/// </summary>
		public static string jackpot = "MINOR";
		/// <summary>
		/// When above zero, InitPrizes keeps only first-place scenarios and ActivateFruit shows the
		/// Game/Fruits child with this number as its name; zero suppresses the fruit entirely.
		/// </summary>
		public static int extraspins = 8;
		/// <summary>
		/// Multiplier on total bet: InitPrizes spreads prize × TotalBet over the paid dots, and
		/// DestroyLater adds the same product to the player win.
		/// </summary>
		public static int prize = 5;
        public static int idx = 0;

		public AudioClip featureIntro;
		public AudioClip featureLoop;
		public AudioClip normalModeLoop;
		public AudioClip powerupModeLoop;
		public AudioClip eatDot;
		public AudioClip eatPowerup;
		public AudioClip eatFruit;
		public AudioClip eatGhost;
		public AudioClip dieSound;
		public AudioClip resultsSound;
		public AudioClip releaseSound;
        public AudioClip fruitPrizeSound;
		public AudioClip ghostPrizeSound;
		public AudioClip miniJackpotSound;
		public AudioClip minorJackpotSound;
		public AudioClip majorJackpotSound;
		public AudioClip grandJackpotSound;
		public AudioClip pickPacmanSound;
		public AudioClip positionPacmanSound;

		//references
        public UILabel prizeLabel, freeGamesLabel, prizeWonLabel;
		/// <summary>
		/// Indexed by runner id 0 to 3, the ids that SelectPacman rotates.
		/// </summary>
		public UILabel[] dotCounters = new UILabel[4];
		public Transform[] numberHolders = new Transform[4];
		
        //private hash for movers' next target
		private Dictionary<string, List<GameObject>> paths = new Dictionary<string, List<GameObject>>();

        //private hash for movers' near-future route
        private Dictionary<string, PathInfo> currentPath = new Dictionary<string, PathInfo>();

		//misc
		public bool paused = false;
		/// <summary>
		/// Id of the scenario's chosen runner; after SelectPacman it equals the clicked id and
		/// indexes numberHolders.
		/// </summary>
		public int pacmanID;
		/// <summary>
		/// Used both for mover speed and for turning seconds into fixed steps in WaitSeconds: at
		/// 50, an 8 second wait becomes 400 unpaused fixed steps.
		/// </summary>
		public int framesPerSecond = 50;
		/// <summary>
		/// One instance reused for every wait in WaitSeconds.
		/// </summary>
		YieldInstruction waitTime = new WaitForFixedUpdate();
		/// <summary>
		/// blueGhosts guards ActivateBlueGhosts against re-entry and decides which loop resumes
		/// after an award; gameOver makes EndGame run once and freezes GetNextTarget.
		/// </summary>
		bool blueGhosts = false, gameOver = false;
		/// <summary>
		/// currentPrize sums dot and non-jackpot ghost prizes; dotPrize and ghostPrize are set once
		/// by InitPrizes.
		/// </summary>
		float currentPrize = 0, dotPrize, ghostPrize;
		public int roundID;
		/// <summary>
		/// triggerWin is the player win captured at Start, before DestroyLater adds to it;
		/// jackpotPrize stays 0 unless a jackpot balance is read.
		/// </summary>
		float triggerWin = 0, jackpotPrize;

		/// <summary>
		/// Set once so the fruit appears at most one time per round, however many runners reach ten
		/// dots.
		/// </summary>
		bool fruitShown;
		bool pacmanSelected;
		/// <summary>
		/// Each mode loop is played on its own child object, so switching modes destroys the other
		/// mode's owner.
		/// </summary>
		GameObject normalLoopOwner, powerLoopOwner;
		
		/// <summary>
		/// Build mover paths
		/// </summary>
		void BuildPaths()
		{
			// Expects one child per round named with its round ID, each holding one path per mover
			// named like the mover, with waypoint children named "0", "1" and so on.
			Transform pathsRoot = transform.FindChild("Game/Paths");

			foreach(Transform t in pathsRoot)
			{
				List<GameObject> pool = new List<GameObject>();
				// Round names must be unique, since Dictionary.Add throws on a repeated key.
				paths.Add(t.gameObject.name, pool);
				foreach(Transform path in t) pool.Add(path.gameObject);
			}
		}

		/// <summary>
		/// Initialize the prize
		/// </summary>
		void InitPrizes()
		{
            // Scenarios are filtered by the static jackpot and extraspins settings, one is picked
            // at random, and its parent and own names choose the round and the runner.
            FeatureScenario[] scenarios = gameObject.GetComponentsInChildren<FeatureScenario>();
            List<FeatureScenario> selectedScenarios = new List<FeatureScenario>();

            for (int i = 0; i < scenarios.Length; i++)
            {
                FeatureScenario scenario = scenarios[i];
                // With a jackpot set only jackpot scenarios qualify, and with extra spins only
                // first-place ones; both filters apply together.
                if ((jackpot != "NONE") && !scenario.jackpot) continue;
                if (extraspins > 0 && !scenario.firstPlace) continue;
                selectedScenarios.Add(scenario);
            }

            // The integer Random.Range excludes its upper bound, so every qualifying scenario is
            // equally likely, and at least one must pass the filters.
            FeatureScenario choosed = selectedScenarios[UnityEngine.Random.Range(0, selectedScenarios.Count)];

            // The scenario's parent name must parse as an integer; it selects the path set that
            // GetNextTarget reads.
            roundID = int.Parse(choosed.transform.parent.gameObject.name);

            // The scenario's own name must match a runner under Game/Pacmen; that runner is
            // flagged as the selected one.
            FeaturePacman pm = transform.FindChild("Game/Pacmen/" + choosed.gameObject.name).GetComponent<FeaturePacman>();

            pm.isSelected = true;
            pacmanID = pm.id;

            //get dot prize
            int paidDots = (choosed.totalDots - (jackpot != "NONE" ? 25 : 0));
            // Every paid dot gets an equal share: prize 5, TotalBet 100 and 125 total dots with a
            // jackpot give 125 − 25 = 100 paid dots and a dot prize of 5.
            dotPrize = prize * PMComponent.GetInstance<PlayerBetLines>(true).TotalBet / paidDots;
            // A non-jackpot ghost pays as much as 25 dots.
            ghostPrize = 25 * dotPrize;
		}

		/// <summary>
        /// Get the next target of a mover
		/// </summary>
        /// <param name="mover"></param>
        /// <returns></returns>
		public Vector3 GetNextTarget(FeatureMover mover)
        {
			// Stopped rounds and dead movers get their own position back, so they hold still.
			if(gameOver || !mover.alive) return mover.transform.localPosition;
			
			// Lookups use the GameObject name, so mover names must be unique and match the path
			// names under the round.
			string key = mover.gameObject.name;

            //If the mover is in a state of route, then..
            if (currentPath.ContainsKey(key))
            {
                // The index is advanced before the lookup, so node 0, returned when the route is
                // first registered, is not repeated.
                PathInfo pInfo = currentPath[key];
                pInfo.nodeID++; //next node

                //if we're on the end of the path node, stay in place
                if (pInfo.nodeID >= pInfo.pathData.transform.childCount)
                {
                    return mover.transform.localPosition;
                }
                else
                {
                    // Waypoints after the first are snapped to the 59-unit grid, e.g. x = 120
                    // gives round(2.03) × 59 = 118.
                    Vector3 tPos = pInfo.pathData.transform.FindChild(pInfo.nodeID.ToString()).localPosition;
                    tPos.x = Mathf.Round(tPos.x / 59f) * 59f;
                    tPos.y = Mathf.Round(tPos.y / 59f) * 59f;

                    //return
                    return tPos;
                }
            }

            //If mover is not in a state of route..
            else
            {
                // A round with no path set leaves every mover in place.
                if (!paths.ContainsKey(roundID.ToString())) return mover.transform.localPosition;

                //Get.
                List<GameObject> pool = paths[roundID.ToString()];

                // The first call for a mover registers its route and returns waypoint "0"
                // unsnapped; later calls take the route branch above.
                if (pool != null && pool.Count > 0)
                {
                    //Create new PathInfo
                    PathInfo newPath = new PathInfo();
                    newPath.nodeID = 0;


                    //Search mover's PathInfo.
                    for (int i = 0; i < pool.Count; i++)
                    {
                        GameObject path = pool[i];
                        // Only a path named like the mover is taken; a later match would overwrite
                        // an earlier one.
                        if (path.name != key) continue;

                        //Found
                        newPath.pathData = path;
                    }


                    // A mover is registered only here and only when absent, so each mover has one
                    // route per round.
                    currentPath.Add(key, newPath); //add 
                    return newPath.pathData.transform.FindChild(newPath.nodeID.ToString()).localPosition; //get first node position
                }
            }

            return mover.transform.localPosition;

		}

		/// <summary>
		/// Start mover
		/// </summary>
		/// <param name="movers"></param>
		/// <param name="id"></param>
		/// <returns></returns>
		IEnumerator StartMover(List<FeatureMover> movers,int id)
		{
			// Uses WaitSeconds rather than real time, so a pause also holds back movers still
			// waiting to start.
			yield return StartCoroutine(WaitSeconds(movers[id].startDelay));
			// The first GetNextTarget call registers the route and returns waypoint 0, which sets
			// the mover going on its next FixedUpdate.
			movers[id].target = GetNextTarget(movers[id]);
			movers[id].OnStartMoving(roundID);
		}

		/// <summary>
		/// Start Movers.
		/// </summary>
		/// <returns></returns>
		IEnumerator StartMovers()
		{
			// Every mover gets OnInitRound at once, and each start runs as its own coroutine, so
			// start delays overlap rather than add up.
			List<FeatureMover> movers = PMComponent.GetInstances<FeatureMover>();

			for(int i = 0; i < movers.Count; i++)
			{
				movers[i].OnInitRound(roundID);
				StartCoroutine(StartMover(movers, i));
			}

			yield break;
		}

		/// <summary>
		/// Stop Movers.
		/// </summary>
		void StopMovers()
		{
			// Setting target to the current position stops each mover on its next step; the
			// following OnTargetReached call then gets the same position back because gameOver is
			// already set.
			List<FeatureMover> movers = PMComponent.GetInstances<FeatureMover>();

			for(int i = 0; i < movers.Count; i++) 
				movers[i].target = movers[i].transform.localPosition;
		}

		/// <summary>
		/// Activate Fruit.
		/// </summary>
		void ActivateFruit()
		{
			// Requires extra spins and runs only once; the fruit shown is the Game/Fruits child
			// named by the extra-spin count, e.g. "Game/Fruits/8".
			if(extraspins == 0 || fruitShown) return;
			fruitShown = true;
			
			transform.FindChild("Game/Fruits/" + extraspins).gameObject.SetActive(true);
		}

		/// <summary>
		/// Award extra spins.
		/// </summary>
		/// <param name="fruit"></param>
		/// <returns></returns>
		IEnumerator AwardExtraSpins(GameObject fruit)
		{
			//stop music
			if(normalLoopOwner) Destroy(normalLoopOwner);
			// Both mode loops are dropped, and the one-frame yield lets Unity finish the deferred
			// Destroy before the one-shot sound plays.
			if(powerLoopOwner) Destroy(powerLoopOwner);

			yield return 0;
			
			PMMusicSource.instance.PlayOneShot(eatFruit);

			// Freezes movers and WaitSeconds countdowns; the WaitForSeconds calls below run on
			// real time, so the award screen lasts its full four seconds.
			paused = true;
			fruit.SetActive(false);

			yield return new WaitForSeconds(1);

			PMMusicSource.instance.PlayOneShot(fruitPrizeSound);
			transform.FindChild("UI/PrizeWon").gameObject.SetActive(true);
			transform.FindChild("UI/PrizeWon/Fruits").gameObject.SetActive(true);
			// The fruit object's name picks the prize image and is also shown as the prize and
			// free-games text.
			transform.FindChild("UI/PrizeWon/Fruits/" + fruit.name).gameObject.SetActive(true);
			transform.FindChild("UI/PrizeWon/Jackpots").gameObject.SetActive(false);
			prizeWonLabel.text = fruit.name;
			
			yield return new WaitForSeconds(3);
			
			//enable game
			paused = false;
			
			transform.FindChild("UI/PrizeWon").gameObject.SetActive(false);
			
			freeGamesLabel.text = fruit.name;
			
			//sound
			if(blueGhosts) PlayPowerupLoop();
			else PlayNormalLoop();
		}

		/// <summary>
		/// Award for eating dot.
		/// </summary>
		void AwardDotPrize()
		{
			currentPrize += dotPrize;
			// The all-# format prints an empty string for 0; the results dialog uses ##0 instead
			// to show a zero.
			prizeLabel.text = currentPrize.ToString("###,###,###");
		}

		/// <summary>
		/// Award for eating ghost.
		/// </summary>
		/// <param name="pacman"></param>
		/// <param name="ghost"></param>
		/// <returns></returns>
		IEnumerator AwardGhostPrize(FeaturePacman pacman,GameObject ghost)
		{
			//stop music
			if(normalLoopOwner) Destroy(normalLoopOwner);
			// Same sequence as the fruit award: drop loops, wait one frame for Destroy, then pause
			// the round.
			if(powerLoopOwner) Destroy(powerLoopOwner);

			yield return 0;
			
			PMMusicSource.instance.PlayOneShot(eatGhost);
			paused = true;
			
			FeatureGhost g = ghost.GetComponent<FeatureGhost>();
			// Exempts the eaten ghost from the pause so it can keep moving at speed 20 while
			// everything else is frozen.
			g.ignorePause = true;
			g.defaultSpeed = 20;
			g.TurnNormal(jackpot);
			// Only the body is hidden, leaving the rest of the ghost visible for the one-second
			// wait before the whole object is hidden.
			ghost.transform.FindChild("Body").gameObject.SetActive(false);
			
			yield return new WaitForSeconds(1);
			
			//hide ghost
			ghost.SetActive(false);
			
			//prize
			bool wonJackpot = (jackpot != "NONE") && ghost.transform.FindChild("Jackpot").gameObject.activeSelf;
			
			transform.FindChild("UI/PrizeWon").gameObject.SetActive(true);
			transform.FindChild("UI/PrizeWon/Fruits").gameObject.SetActive(false);
			transform.FindChild("UI/PrizeWon/Jackpots").gameObject.SetActive(true);
			// Shows the child for the won tier, or the "NONE" child for a plain ghost prize.
			transform.FindChild("UI/PrizeWon/Jackpots/" + (wonJackpot ? jackpot : "NONE")).gameObject.SetActive(true);
			
			float prizeWon = 0;
			if(!wonJackpot)
			{
				// Plain ghost prize: shown now and added to currentPrize only after the two-second
				// display.
				PMMusicSource.instance.PlayOneShot(ghostPrizeSound);
				prizeWon = ghostPrize;
				prizeWonLabel.text = prizeWon.ToString("###,###,###");
			}
			else
			{
				//play jackpot sound
				switch(jackpot)
				{
				case "MINI": PMMusicSource.instance.PlayOneShot(miniJackpotSound); break;
				case "MINOR": PMMusicSource.instance.PlayOneShot(minorJackpotSound); break;
				case "MAJOR": PMMusicSource.instance.PlayOneShot(majorJackpotSound); break;
				case "GRAND": PMMusicSource.instance.PlayOneShot(grandJackpotSound); break;
				}

                // A top-level "balance" takes precedence over the per-tier entry, looked up under
                // the lowercase tier name, e.g. "minor".
                if (JackpotCredits.jackpots.ContainsKey("pacman"))
                {
                    PMNetworkCore.JackpotData prizeInfo = JackpotCredits.jackpots["pacman"];
                    string winBalance = string.Empty;
                    if (prizeInfo.ContainsKey("balance"))
                        winBalance = prizeInfo["balance"] as string;
                    else if(prizeInfo.ContainsKey(jackpot.ToLower()))
                    {
                        Dictionary<string, object> jackpotprizeInfo = prizeInfo[jackpot.ToLower()] as Dictionary<string, object>;
                        if (jackpotprizeInfo.ContainsKey("balance"))
                            winBalance = jackpotprizeInfo["balance"] as string;
                    }

                    // Parsed with the invariant culture, so a balance such as "1234.50" reads the
                    // same on any device locale; the jackpot is kept apart from currentPrize and
                    // only joins the total in the results.
                    this.jackpotPrize = float.Parse(winBalance, System.Globalization.CultureInfo.InvariantCulture);
                    prizeWonLabel.text = jackpotPrize.ToString("###,###,###,###");
                }

                // Waits for the jackpot claim to finish before the display timer starts.
                yield return StartCoroutine((PMNetwork.Instance as GameNetwork).ClaimJackpot());
			}
			 
			
			// Real-time display before the round resumes; the fruit prize children shown in
			// AwardExtraSpins are not hidden here.
			yield return new WaitForSeconds(2);
			//enable game
			paused = false;
			
			transform.FindChild("UI/PrizeWon").gameObject.SetActive(false);
			transform.FindChild("UI/PrizeWon/Jackpots/" + (wonJackpot ? jackpot : "NONE")).gameObject.SetActive(false);
			
			if(!wonJackpot)
			{
				currentPrize += prizeWon;
				prizeLabel.text = currentPrize.ToString("###,###,###");
			}
			
			//sound
			if(blueGhosts) PlayPowerupLoop();
			else PlayNormalLoop();
		}

		public void EndGame()
        {
            // The runner's death and the timer both end the game; only the first one counts.
            if (gameOver) return;

            // Stops the normal loop and other sounds before the die sound is played one frame
            // later in DestroyLater.
            Destroy(normalLoopOwner);
            PMMusicSource.instance.StopSound(-1);
			// Set before StopMovers so the OnTargetReached calls that follow get the movers' own
			// positions back.
			gameOver = true;

			//stop all movers immediately
			StopMovers();
			// The results, prize claim and return to the main game run from here over several
			// seconds.
			StartCoroutine(DestroyLater());
        }

        /// <summary>
		/// Deal with pacman collision.
		/// </summary>
		public void ProcessCollision(FeaturePacman pacman, GameObject item)
        {
			//ghost
			if(item.GetComponent<FeatureGhost>() != null)
			{
				//turn movement to ghost eaten mode
				if(blueGhosts) StartCoroutine(AwardGhostPrize(pacman, item)); else
				{
					// Touching a ghost outside blue mode kills the runner; only the selected
					// runner's death ends the round.
					pacman.Die();
					if(pacman.isSelected) EndGame();
				}
			}
			//dot
			else
			{
				// Item type is read from the sprite name; unknown names do nothing.
				switch(item.GetComponent<SpriteRenderer>().sprite.name)
				{
				case "DotSmall":
					
					//increment pacman dot counter
					pacman.dotsCollected ++;
					// The fruit is triggered only on exactly the tenth dot, and ActivateFruit
					// still shows it only once per round.
					if(pacman.dotsCollected == 10) ActivateFruit();
					// The counter slot follows the runner's current id, which SelectPacman may
					// have rotated.
					dotCounters[pacman.id].text = pacman.dotsCollected.ToString();
					
					AwardDotPrize();

				PMMusicSource.instance.PlayOneShot(eatDot);

					break;
				case "DotBig":

					//increment pacman dot counter
					pacman.dotsCollected ++;
					if(pacman.dotsCollected == 10) ActivateFruit();
					dotCounters[pacman.id].text = pacman.dotsCollected.ToString();
					
					// Started even while ghosts are already blue; the coroutine then exits at
					// once, but the dot is still paid.
					StartCoroutine(ActivateBlueGhosts(pacman));
					AwardDotPrize();
					
					PMMusicSource.instance.PlayOneShot(eatPowerup);

					break;
				// All four fruit names lead to the same award; the fruit's object name decides
				// what is displayed.
				case "Chery":
					StartCoroutine(AwardExtraSpins(item));
					break;
				case "Apple":
					StartCoroutine(AwardExtraSpins(item));
					break;
				case "Orange":
					StartCoroutine(AwardExtraSpins(item));
					break;
				case "Strawberry":
					StartCoroutine(AwardExtraSpins(item));
					break;
				}
			}
		}

		/// <summary>
		/// Wait game time.
		/// </summary>
		/// <param name="seconds"></param>
		/// <returns></returns>
		public IEnumerator WaitSeconds(float seconds)
		{
			//estimate number of frames
			int waitFrames = Mathf.RoundToInt(seconds * framesPerSecond);

			// Counts fixed steps instead of elapsed time so paused steps do not count: 1 s at 50
			// fps is 50 unpaused steps, and anything under 0.01 s rounds to 0 and returns at once.
			while(waitFrames > 0)
			{
				//wait next frame
				yield return waitTime;

				//decrement wait counter
				if(!paused) waitFrames --;
			}
		}

		/// <summary>
		/// Activates blue ghosts.
		/// </summary>
		/// <param name="pacman">actor</param>
		/// <returns></returns>
		IEnumerator ActivateBlueGhosts(FeaturePacman pacman)
		{
			//ignore mutiple eats
			if(blueGhosts) yield break;

			// Re-entry is blocked by blueGhosts, so only the first powerup's runner chases until
			// the effect ends.
			PlayPowerupLoop();

			pacman.BeginChase();
			blueGhosts = true;
			
			// The ghost list is taken once, so the same ghosts, eaten ones included, are turned
			// white and back to normal later.
			List<FeatureGhost> ghosts = PMComponent.GetInstances<FeatureGhost>();
			
			//turn all ghosts blue
			for(int i = 0; i < ghosts.Count; i++) ghosts[i].TurnBlue(jackpot);
			
			//count for 8 seconds
			yield return StartCoroutine(WaitSeconds(8));
			
			//turn them white
			for(int i = 0; i < ghosts.Count; i++) ghosts[i].TurnWhite();

            // Blue mode lasts 8 unpaused seconds plus 1 white second before ghosts turn dangerous
            // again.
            yield return StartCoroutine(WaitSeconds(1));

			//turn movement back
			PlayNormalLoop();
			// Cleared before TurnNormal runs, so a ghost collision from here on kills the runner.
			blueGhosts = false;
			for(int i = 0;i < ghosts.Count; i++) ghosts[i].TurnNormal(jackpot);
			pacman.EndChase();
		}

		/// <summary>
		/// UnityEvent: Start
		/// </summary>
		// Use this for initialization
		void Start()
		{
			// Plays the intro, records the starting win, builds paths before any mover needs them,
			// then starts the intro sequence.
			PMMusicSource.instance.PlaySound(featureIntro, false, true);

			// Read before DestroyLater adds the feature win, so it holds only the win that started
			// the feature.
			triggerWin = PMSharedData.playerWin.Value;
			BuildPaths();
			StartCoroutine(ShowIntro());
		}

		/// <summary>
		/// Show results dialog
		/// </summary>
		void ShowResultsDialog()
		{
			PMMusicSource.instance.PlayOneShot(resultsSound);
			transform.FindChild("UI/Result").gameObject.SetActive(true);

			//jackpot stats
			if(jackpot == "NONE")
 			transform.FindChild("UI/Result/stats-Jackpot-Type").gameObject.SetActive(false); else
 			{
 			// Shows the tier's image and jackpotPrize, which stays 0 if no jackpot ghost was eaten
 			// or no balance was read.
 			transform.FindChild("UI/Result/stats-Jackpot-Type/" + jackpot).gameObject.SetActive(true);
            transform.FindChild("UI/Result/labelJackpotWin").GetComponent<UILabel>().text = jackpotPrize.ToString("###,###,###,##0");
 			}

			//other stats
			transform.FindChild("UI/Result/labelTriggerWin").GetComponent<UILabel>().text = triggerWin.ToString("###,###,###,##0");
			// The ##0 formats print "0" for zero, unlike the in-game labels.
			transform.FindChild("UI/Result/labelPrizeWin").GetComponent<UILabel>().text = currentPrize.ToString("###,###,###,##0");
			transform.FindChild("UI/Result/labelExtraFreeGames").GetComponent<UILabel>().text = extraspins.ToString();

			//total
			transform.FindChild("UI/Result/labelTotalWin").GetComponent<UILabel>().text = (triggerWin + currentPrize + jackpotPrize).ToString("###,###,###,##0");
		}

		void PlayNormalLoop()
		{
			// Drops the powerup loop and plays the normal loop on a new child object, so
			// destroying that child is how it is dropped later.
			if(powerLoopOwner != null) Destroy(powerLoopOwner);
			normalLoopOwner = new GameObject(); normalLoopOwner.transform.parent = transform;
			normalLoopOwner.name = "normal loop";
			PMMusicSource.instance.PlaySound(normalModeLoop, true, true, normalLoopOwner);
		}

		void PlayPowerupLoop()
		{
			// Mirror of PlayNormalLoop for the powerup music.
			if(normalLoopOwner != null) Destroy(normalLoopOwner);
			powerLoopOwner = new GameObject(); powerLoopOwner.transform.parent = transform;
			powerLoopOwner.name = "powerup loop";
			PMMusicSource.instance.PlaySound(powerupModeLoop, true, true, powerLoopOwner);
		}
		
		IEnumerator ShowIntro()
		{
			// Intro runs 3.4 s before the rules appear and another 0.6 s before BeginGame freezes
			// both animations.
			transform.FindChild("UI/Intro").gameObject.SetActive(true);
			yield return new WaitForSeconds(3.4f);
			transform.FindChild("UI/Rules").gameObject.SetActive(true);
			yield return new WaitForSeconds(0.6f);
			StartCoroutine(BeginGame());
		}
		
		//Pacman selected
        public void SelectPacman(int id)
        {
            // Reached from a click or from AutoSelectPacman; hiding the colliders blocks any
            // further click.
            PMMusicSource.instance.PlayOneShot(pickPacmanSound);

            numberHolders[id].GetComponent<iTweenEvent>().enabled = true;
            
            transform.FindChild("UI/Selection" + id).gameObject.SetActive(true);

            transform.FindChild("UI/Colliders").gameObject.SetActive(false);

            //Calculate rotation delta between current - clicked
            int delta = (pacmanID + 4 - id) % 4;

            //Rotate animation
            Animator anim = transform.FindChild("UI/Intro").gameObject.GetComponent<Animator>();
            // delta is the rotation from the scenario runner to the clicked slot: pacmanID 1 and
            // click 3 give (1 + 4 − 3) % 4 = 2, playing "Select3" from slightly past the paused
            // intro frame.
            anim.Play("Select" + (delta + 1), 0, anim.GetCurrentAnimatorStateInfo(0).normalizedTime + 0.15f);
            anim.speed = 1; //ani play;
            // Resumes the intro and rules animations that BeginGame froze.
            transform.FindChild("UI/Rules").GetComponent<Animator>().speed = 1;


            // Set before the ids are rotated; BeginGame and AutoSelectPacman poll it.
            pacmanSelected = true;

            //follow selected pacman     
            FeaturePacman[] pacmen = GetComponentsInChildren<FeaturePacman>(true);
            // Shifting every id by delta moves the scenario's runner to the clicked id: with delta
            // 2, old id 1 becomes (4 + 1 − 2) % 4 = 3.
            for (int i = 0; i < pacmen.Length; i++) pacmen[i].id = (4 + pacmen[i].id - delta) % 4;
            pacmanID = id;
        }
		
		IEnumerator AutoSelectPacman()
		{
			yield return new WaitForSeconds(10f);
			// After 10 s a random id 0 to 3 is chosen unless the player has already picked.
			if(!pacmanSelected) SelectPacman(UnityEngine.Random.Range(0,4));
		}

		IEnumerator BeginGame()
        {
			// Intro and rules are frozen until SelectPacman restarts them, and the colliders
			// enabled here take the click.
			transform.FindChild("UI/Intro").GetComponent<Animator>().speed = 0; //pause
			transform.FindChild("UI/Rules").GetComponent<Animator>().speed = 0; //pause
			transform.FindChild("UI/Colliders").gameObject.SetActive(true);
			// Must run before any selection, since SelectPacman needs pacmanID to compute the
			// rotation.
			InitPrizes();
			
			StartCoroutine(AutoSelectPacman());
			//wait for pacman selection
			while(!pacmanSelected) yield return 0;
			
			// Waits for the selection animation before the positioning sound, then 2.5 s more
			// before the round starts.
			yield return new WaitForSeconds(.2f);
			PMMusicSource.instance.PlayOneShot(positionPacmanSound);
			
			//move entities to first round position
			yield return new WaitForSeconds(2.5f);
			
			//begin
			paused = false;
			// Runners become active only now, and StartMovers then gives each mover its first
			// waypoint after its delay.
			transform.FindChild("Game/Pacmen").gameObject.SetActive(true);
			PMMusicSource.instance.PlaySound(featureLoop, true, false);
			PlayNormalLoop();
			
			StartCoroutine(StartMovers());

			//hide intro
			yield return new WaitForSeconds(.2f);
			// The intro animator is disabled after 0.2 s, once the round is running.
			transform.FindChild("UI/Intro").GetComponent<Animator>().enabled = false;
		}

		IEnumerator DestroyLater()
        {

            // The one-frame delay lets EndGame's Destroy take effect before the die sound.
            yield return 0;
			
			PMMusicSource.instance.PlayOneShot(dieSound);

            yield return new WaitForSeconds(2);
			
			//show extra spins
			if(extraspins > 0)
			{
				transform.FindChild("UI/Winner").gameObject.SetActive(true);
				
				// Copies the number sprite of the pacmanID slot, which SelectPacman set to the
				// clicked id, into the winner display.
				Sprite number = numberHolders[pacmanID].GetComponent<SpriteRenderer>().sprite;
				transform.FindChild("UI/Winner/winnerNumberHolder/winnerNumber").GetComponent<SpriteRenderer>().sprite = number;
				transform.FindChild("UI/Winner/winnerNumberHolder/winnerNumber_fade").GetComponent<SpriteRenderer>().sprite = number;

				yield return new WaitForSeconds(3);

				transform.FindChild("UI/Winner").gameObject.SetActive(false);
			}
			
			//show results
			ShowResultsDialog();
            // Waits for the prize claim; afterwards the player win grows by prize × TotalBet, the
            // amount InitPrizes split across the paid dots, whatever was actually eaten.
            yield return StartCoroutine((PMNetwork.Instance as GameNetwork).ClaimPrize());

			//update player win
			PMSharedData.playerWin.Value += prize * PMComponent.GetInstance<PlayerBetLines>(true).TotalBet;

			yield return new WaitForSeconds(4);

			//play release sound
			PMMusicSource.instance.PlayOneShot(releaseSound);

			yield return new WaitForSeconds(1);

			//restore main game
			PMComponent.GetInstance<Gameplay>(true).SetObjectsState(true);
			PMComponent.GetInstance<Gameplay>(true).SetLabelContent(true);
			PMSharedData.GetAllActiveReelsets()[0].reelIDs = BaseGameNetwork.nextReelIDs;
			PMSharedData.GetAllActiveReelsets()[0].ApplyReelIDs();

			//release scene
			Release();

			// The main game resumes with a spin and feature music straight after the release.
			PMComponent.GetInstance<SpinReelset>(true).Spin();
			PMComponent.GetInstance<Gameplay>(true).PlayFeatureMusic();
		}
	}
}
