/*
 * Sends spin requests to the game server for normal, feature and sugar frenzy spins, and copies
 * each response into the shared game state. FillSpinData builds the request form.
 * PostSpinToServerSS, PostFeatureSpinToServerSS and PostSugarFrenzySpinToServer run TalkToServer
 * and turn the raw reply into an SSSpinResponse through a process delegate. ProcessSpinResponseSS
 * then writes the spin id, gamble state, feature state and reels into PMSharedData and the
 * reelset. The static featureID ties a resumed or newly reported feature to the feature_id sent
 * with later feature spins. The class also handles award events and shows or hides the bonus
 * notification.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BaseGameNetwork : PMNetwork {
	/// <summary>
	/// Response type handed to BaseStartGameSessionSS by StartGameSessionSS.
	/// </summary>
	public class BaseSessionResponse : PMNetwork.SSSessionResponse<PMNetwork.SSSessionData> {}

	/// <summary>
	/// Shape of the JSON in an "award" event; AwardHandler reads only name from it.
	/// </summary>
	public class AwardEvent {
		public string type;
		public string name;
		public string game_name;
		public float coins;
	}
	
	/// <summary>
	/// One symbol substitution at a reel and a position, built by ProcessSugarFrenzySubs.
	/// </summary>
	public class SugarFrenzySubTriple {
		public int reel;
		public int pos;
		public string symbol;
	}
	
	/// <summary>
	/// Raw reply of a sugar frenzy spin: ordinary spin data plus the substitutions and the feature
	/// win counter, both of which ProcessSugarFrenzyResponse consumes.
	/// </summary>
	public class SSSugarFrenzyResponse {
		public class SSSFData : PMNetworkGame.SSSpinResponse.SSSpinData {
			public Dictionary<string, object> feature_subs;
			public float feature_win_counter;
		}
		
		public SSSFData res;
	}

	public static string featureSpinID;
	/// <summary>
	/// Set by the resume methods and by ProcessSpinResponseSS, and sent as feature_id with every
	/// non-normal spin.
	/// </summary>
	public static string featureID;
	public static string nextReelIDs;

	/// <summary>
	/// Replaced with a new list on each ProcessSugarFrenzySubs call, so it is empty rather than
	/// null when the server sends no substitutions.
	/// </summary>
	public List<SugarFrenzySubTriple> sugarfrenzysubs;
	public float sugarFrenzyWinCounter;
	
	protected virtual void CustomFeatureSpinData(WWWForm form) {}

	protected virtual void CustomResumeFeature() {}

	protected virtual void CustomResumeSugarFrenzy() {}
	
	
	/// <summary>
	/// Polls once per frame until the win counter has finished and any open PMFeatureDialog reports
	/// done, then calls onSuccess.
	/// </summary>
	public virtual IEnumerator AddFeature(System.Action onSuccess) {
		var gameplay = (IDefaultGameplay)PMComponent.GetInstance("DefaultGameplay");
		while (!gameplay.WinCounterCompleted()) {
			yield return 0;
		}
		while (PMComponent.InstanceExists<PMFeatureDialog>() && !PMComponent.GetInstance<PMFeatureDialog>(true, true).done) {
			yield return 0;
		}
		onSuccess();
	}
	
	/// <summary>
	/// Same wait as AddFeature, but waits for the sugar frenzy intro to disappear instead of the
	/// feature dialog.
	/// </summary>
	public virtual IEnumerator AddSugarFrenzyFeature(System.Action onSuccess) {
		IDefaultGameplay gameplay = (IDefaultGameplay) PMComponent.GetInstance("DefaultGameplay");
		while (!gameplay.WinCounterCompleted()) {
			yield return 0;
		}
		while (PMComponent.InstanceExists<TALLALOR.SugarFrenzySS.SugarFrenzyIntro>()) {
			yield return 0;
		}
		
		onSuccess();
	}
	
	/// <summary>
	/// Normal spins use the base form. Every other spin type sends the feature fields instead.
	/// </summary>
	protected override void FillSpinData(WWWForm form, PMNetworkGame.SpinDataTransport transport, ref bool winPosted, bool late) {
		if (PMSharedData.lastSpinType == "normal") {
			base.FillSpinData(form, transport, ref winPosted, late);
			return;
		}
		
		form.AddField("feature_id", featureID);
		// A late post takes playerWin as already holding this spin's win. Otherwise winValue is
		// added: playerWin 10 plus winValue 2.5 gives "12.50", and 0.5 gives "0.50".
		form.AddField("win_counter", (late ? PMSharedData.playerWin : PMSharedData.playerWin + transport.winValue).ToString("###########0.00"));
		form.AddField("reel_stops", transport.reelset.nextSpinStops);
		form.AddField("reels", transport.reelset.currentReelIDs);

		form.AddField("multiplier", PMSharedData.winMultiplier.ToString());
		
		// Runs last, so subclasses can add fields after the standard ones.
		CustomFeatureSpinData(form);
	}

	/**
	 * @brief Override this to supply custom resume behaviour.
	 * The following keys are supplied by the server and can be used in the override:
	 *  - Feature_ID
	 *  - Extraspins - use SetExtraSpins(string) to set the remaining extraspins after parsing the format.
	 *  - Reels
	 */
	public override void ResumeUnfinishedFeature() {
		if (PMNetworkGame.unfinishedFeature == null || !online)
			return;
		
		// Resumed features always start at multiplier 1.
		PMSharedData.winMultiplier = 1;

		if (PMNetworkGame.unfinishedFeature.ContainsKey("Feature_ID")) {
			featureID = PMNetworkGame.unfinishedFeature["Feature_ID"] as string;
		}

		if (PMNetworkGame.unfinishedFeature.ContainsKey("Extraspins")) {
			SetExtraSpins(PMNetworkGame.unfinishedFeature["Extraspins"] as string);
		}
		
		if (PMNetworkGame.unfinishedFeature.ContainsKey("Reels")) {
			nextReelIDs = PMNetworkGame.unfinishedFeature["Reels"] as string;
		}
		
		if (PMSharedData.freeGames == 0 && PMSharedData.lastSpinType == "normal")
		{
			PMSharedData.freeGames = 1; // Trigger appearance of feature dialog.  May result in feature appearing even if there is one unfinished response.
		}

		CustomResumeFeature();
	}

	/// <summary>
	/// Clears sugarFrenzyFeature so that later feature spins post to "feature_spin". start_stops is
	/// read only when start_reels is present, and both go to the first reelset.
	/// </summary>
	public override void ResumeUnfinishedFeatureSS() {
		if (PMNetworkGame.unfinishedFeature == null || !online)
			return;
		
		PMSharedData.winMultiplier = 1;
		
		featureID = PMNetworkGame.unfinishedFeature["feature_id"] as string;
		PMNetworkGame.sugarFrenzyFeature = false;
		
		if (PMNetworkGame.unfinishedFeature.ContainsKey("start_reels")) {
			var r = PMSharedData.GetAllReelsets()[0];
			r.reelIDs = PMNetworkGame.unfinishedFeature["start_reels"] as string;
			r.currentSpinStops = PMNetworkGame.unfinishedFeature["start_stops"] as string;
		}
		
		CustomResumeFeature();
	}
	
	/// <summary>
	/// Setting sugarFrenzyFeature makes PostFeatureSpinData target "sugar_frenzy_spin". The saved
	/// substitutions are rebuilt before the subclass hook runs.
	/// </summary>
	public override void ResumeUnfinishedSugarFrenzy() {
		if (PMNetworkGame.unfinishedSugarFrenzy == null || !online)
			return;
		
		PMSharedData.winMultiplier = 1;
		
		featureID = PMNetworkGame.unfinishedSugarFrenzy["feature_id"] as string;
		PMNetworkGame.sugarFrenzyFeature = true;
		ProcessSugarFrenzySubs(PMNetworkGame.unfinishedSugarFrenzy.subs);

		CustomResumeSugarFrenzy();
	}

	/// <summary>
	/// Passed to TalkToServer as a callback for normal spins only; feature spins pass none.
	/// </summary>
	void UpdatePendingBet(Reelset r) {
		PMSharedData.pendingBet -= r.currentBet;
	}
	
	/// <summary>
	/// Generic so that each endpoint can parse its own reply type. If TalkToServer yields no value,
	/// result is called with null.
	/// </summary>
	protected IEnumerator PostNormalSpinData<T>(WWWForm form, Reelset r, System.Action<PMNetworkGame.SSSpinResponse> result, System.Func<T, PMNetworkGame.SSSpinResponse> process)
		where T : new() {
		T resraw = default(T);
		PMNetworkGame.SSSpinResponse res = null;
		yield return StartCoroutine(TalkToServer<T>(
				PMNetworkGame.GetGameURL("spin"),
				form, 
				"Failed to send spin info. Null response from server", 
				value => resraw = value,
				null, null,
				() => UpdatePendingBet(r),
				0
				));

		if (resraw != null) {
			res = process(resraw);
		}

		result(res);
	}

	/// <summary>
	/// The reply already has the final type, so the process step returns it unchanged.
	/// </summary>
	override protected IEnumerator PostSpinToServerSS(WWWForm form, Reelset r, System.Action<PMNetworkGame.SSSpinResponse> result) {
		yield return StartCoroutine(PostNormalSpinData<PMNetworkGame.SSSpinResponse>(form, r, result, value => value));
	}
	
	/// <summary>
	/// The endpoint is chosen by PMNetworkGame.sugarFrenzyFeature at the moment of posting.
	/// </summary>
	protected IEnumerator PostFeatureSpinData<T>(WWWForm form, Reelset r, System.Action<PMNetworkGame.SSSpinResponse> result, System.Func<T, PMNetworkGame.SSSpinResponse> process)
		where T : new() {
		T resraw = default(T);
		PMNetworkGame.SSSpinResponse res = null;
		form.AddField("feature_id", featureID);
		yield return StartCoroutine(TalkToServer<T>(
			PMNetworkGame.GetGameURL(PMNetworkGame.sugarFrenzyFeature ? "sugar_frenzy_spin" : "feature_spin"), 
				form, 
				"Failed to send spin info. Null response from server", 
				value => resraw = value,
				null, null, null
				)
			);

		if (resraw != null) {
			res = process(resraw);
		}

		result(res);
	}

	override protected IEnumerator PostFeatureSpinToServerSS(WWWForm form, Reelset r, System.Action<PMNetworkGame.SSSpinResponse> result) {
		yield return StartCoroutine(PostFeatureSpinData<PMNetworkGame.SSSpinResponse>(form, r, result, value => value));		
	}
	
	/// <summary>
	/// Each value must be a dictionary whose "0" and "1" entries are boxed ints and whose "2" entry
	/// is a string. Values that are not dictionaries are skipped, and the outer keys are ignored.
	/// </summary>
	void ProcessSugarFrenzySubs(Dictionary<string, object> data) {
		sugarfrenzysubs = new List<SugarFrenzySubTriple>();

		if (data == null) {
			// nothing to process, this could well be an empty list
			return;
		}
		
		foreach (var entry in data) {
			Dictionary<string, object> raw = entry.Value as Dictionary<string, object>;
			if (raw == null)
				continue;
			
			SugarFrenzySubTriple newSub = new SugarFrenzySubTriple();
			newSub.reel = (int)raw["0"];
			newSub.pos = (int)raw["1"];
			newSub.symbol = raw["2"] as string;
			sugarfrenzysubs.Add(newSub);
		}
	}
	
	/// <summary>
	/// Stores the substitutions and the win counter on this object as a side effect. It then wraps
	/// the same SSSFData object, so later code sees ordinary spin data.
	/// </summary>
	protected PMNetworkGame.SSSpinResponse ProcessSugarFrenzyResponse(SSSugarFrenzyResponse res) {
		ProcessSugarFrenzySubs(res.res.feature_subs);
		sugarFrenzyWinCounter = res.res.feature_win_counter;
		return new PMNetworkGame.SSSpinResponse() {
			res = res.res
		};
	}
	
	override protected IEnumerator PostSugarFrenzySpinToServer(WWWForm form, Reelset r, System.Action<PMNetworkGame.SSSpinResponse> result) {
		yield return StartCoroutine(PostFeatureSpinData<SSSugarFrenzyResponse>(form, r, result, ProcessSugarFrenzyResponse));
	}

	protected virtual void CustomProcessSugarFrenzy(Reelset reelset, PMNetworkGame.SSSpinResponse result) {}

	protected virtual void CustomProcessFeatureSS(Reelset reelset, PMNetworkGame.SSSpinResponse result) {}
	protected virtual void CustomProcessNormalSS(Reelset reelset, PMNetworkGame.SSSpinResponse result) {}

	/// <summary>
	/// The order is spin id, then gamble state, then feature state, then reels, so the Custom hooks
	/// run before the reelset receives its new stops.
	/// </summary>
	override protected void ProcessSpinResponseSS(Reelset reelset, PMNetworkGame.SSSpinResponse result) {
		PMSharedData.spinID = reelset.currentSpinID = result.res.spin_id;
		
		if (result.res.unfinished_gamble != null) {
			PMSharedData.finishPreviousSpinGamble = result.res.unfinished_gamble.spin_id;
			PMGamble.gambleHistory = result.res.unfinished_gamble.gamble_history;
			PMGamble.gambleCard = result.res.unfinished_gamble.gamble_card;
			PMGamble.gambleFinished = result.res.unfinished_gamble.finished;
		} else {
			PMSharedData.finishPreviousSpinGamble = null;
		}
		
		// A sugar frenzy block takes precedence when both feature blocks are present.
		if (result.res.sugar_frenzy_feature != null) {
			featureID = result.res.sugar_frenzy_feature["feature_id"] as string;
			// For example, "3" sets freeGames to 3 and keeps sugarFrenzyFeature true, while "0"
			// clears it.
			PMSharedData.freeGames = int.Parse(result.res.sugar_frenzy_feature["spins_left"] as string);
			// Its last spin (none left) ends it, so the next spin is a normal one.
			PMNetworkGame.sugarFrenzyFeature = PMSharedData.freeGames > 0;
			PMSharedData.winMultiplier = 1;
			CustomProcessSugarFrenzy(reelset, result);
		} else if (result.res.feature != null) {
			PMNetworkGame.sugarFrenzyFeature = false;
			featureID = result.res.feature["feature_id"] as string;
			PMSharedData.freeGames = int.Parse(result.res.feature["spins_left"] as string);
			PMSharedData.winMultiplier = 1;
			CustomProcessFeatureSS(reelset, result);
		} else {
			// A normal spin resets the running feature win and free game count.
			PMSharedData.playerWin.Value = 0;
			PMSharedData.freeGames = 0;
			CustomProcessNormalSS(reelset, result);
		}
		
		PMSharedData.pendingWinSS = 0;
		
		reelset.nextSpinStops = result.res.stop_stops;
		reelset.reelIDs = PMSharedData.pendingReels = result.res.stop_reels;
		reelset.currentWin = result.res.paytable_win;
		reelset.currentPaylineMatches = result.res.matches;
		// The line bets are refreshed only when the server sends a non-empty list.
		if (!string.IsNullOrEmpty(result.res.valid_line_bets)) {
			PlayerBetLines.server_bets = result.res.valid_line_bets;
			PMComponent.GetInstance<PlayerBetLines>(true, true).UpdateFromServer();
		}
	}
	
	/// <summary>
	/// Consumes only "award" events: the award is queued by name and the event is marked viewed.
	/// Any other event returns false.
	/// </summary>
	protected override bool AwardHandler(PMNetworkCore.EventData evt) {
		if (evt.@event == "award") {
			AwardEvent res = JsonFx.Json.JsonReader.Deserialize<AwardEvent>(evt.data);
			PMAward.QueueAward(res.name);
			PMGameEvents.MarkAsViewed(evt);
			return true;
		}
		return false;
	}

	// Kept static to mirror old code, but could be non-static as it's only used as a callback
	new public static IEnumerator GetPaytableSS(PMNetwork netObj, string paytableURL) {
		PMNetworkGame.PaytableResponse result = null;
		// No form is posted. A null result leaves server_payouts unchanged.
		yield return netObj.StartCoroutine(netObj.TalkToServer<PMNetworkGame.PaytableResponse>(paytableURL, null, null, value => result = value));
		
		if (result != null) {
			PayoutManager.server_payouts = result.paytable;
		}
	}

	new public static IEnumerator StartGameSessionSS(PMNetwork netObj, string gameShortName, System.Action onSuccess = null, System.Action<string> onFailure = null) {
		yield return netObj.StartCoroutine(netObj.BaseStartGameSessionSS<PMNetwork.SSSessionData, BaseSessionResponse>(gameShortName, null, onSuccess, onFailure));
	}

	/// <summary>
	/// The notification is released when the balance is under max or a feature is running. For
	/// example, balance 50 with max 100 releases it, while balance 100 with max 100 and no feature
	/// creates it.
	/// </summary>
	void UpdatePlayerBonus(PMSharedData.PlayerBonusData data) {
		if (data.balance < data.max) {
			PMComponent.ReleaseInstance<PMBonusNotification>();
		} else {
			bool running = ((IDefaultGameplay)PMComponent.GetInstance("DefaultGameplay")).FeatureRunning();
			if (running) {
				PMComponent.ReleaseInstance<PMBonusNotification>();
			} else {
				PMComponent.GetInstance<PMBonusNotification>(true, true);
			}
		}
	}
	
	protected override void Awake() {
		base.Awake();
		PMSharedData.playerBonusData.RegisterListener(this, UpdatePlayerBonus);
	}
}
