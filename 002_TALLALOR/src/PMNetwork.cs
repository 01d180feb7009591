using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The network object of a scene: the lobby's and loader's own, and the base of every game's
/// network. It starts the SS game sessions and holds what they return.
/// </summary>
public class PMNetwork : PMNetworkDuels
{
	public static PMNetwork Instance
	{
		get { return PMNetworkCore.instance as PMNetwork; }
	}

	protected override void Awake()
	{
		base.Awake();
		// The bonus and newsletter offers open themselves from what the replies say.
		PMSharedData.dailyBonusData.RegisterListener(this, PMDailyBonus.Offer);
		PMSharedData.miniBonusData.RegisterListener(this, PMMiniGameBonus.Offer);
		PMSharedData.currentPlayerID.RegisterListener(this, PMNewsletter.Offer);
	}

	/// <summary>
	/// A payline as the server sends it: zero-based rows per reel, "r0,r1,...".
	/// </summary>
	public class PaylineData
	{
		public string value;
	}

	/// <summary>
	/// The paylines of the last session, in the server's order.
	/// </summary>
	public static Dictionary<string, PaylineData> server_paylines;

	/// <summary>
	/// The "res" of a session reply; games add their own fields in subclasses.
	/// </summary>
	public class SSSessionData
	{
		public string game_session_id;
		public string max_win;
		public string game_spins;
		public string spin_id;
		public string stop_stops;
		public string stop_reels;
		public string valid_line_bets;
		public Dictionary<string, PaylineData> paylines;
		public SSFeatureData unfinished_feature;
		public SSSugarFrenzyData unfinished_sugar_frenzy;
		public SSGambleData unfinished_gamble;
		public PMBundleLoader.BundleData bundle;
	}

	public class SSSessionResponse<T> where T : SSSessionData
	{
		public T res;
	}

	/// <summary>
	/// Starts an SS session: posts the game's start_session path, keeps the session, its reels,
	/// stops, bets, paylines and unfinished feature, Sugar Frenzy and gamble, fetches the reels,
	/// hands the reply to onResult, loads the paytables, then reports success or the failure.
	/// </summary>
	public IEnumerator BaseStartGameSessionSS<TData, TResp>(string gameShortName, Action<TResp> onResult, Action onSuccess, Action<string> onFailure)
		where TData : SSSessionData
		where TResp : SSSessionResponse<TData>, new()
	{
		string failure = null;
		TResp result = null;

		WWWForm form = new WWWForm();
		form.AddField("game_id", PMGameInfo.GameInfo.Data[gameShortName].GameIndex);

		yield return StartCoroutine(TalkToServer<TResp>(
			PMGameInfo.GameInfo.GetGameURL(gameShortName, "start_session"),
			form,
			"Failed to start game session. Null response from server",
			value => result = value,
			null,
			reason => failure = reason));

		if (result == null || result.res == null)
		{
			if (onFailure != null)
				onFailure(failure ?? "no session");
			yield break;
		}

		TData res = result.res;
		sessionID = res.game_session_id;
		PMSharedData.gameTypeSS = true;
		PMSharedData.highestScore = res.max_win != null ? float.Parse(res.max_win, System.Globalization.CultureInfo.InvariantCulture) : 0f;
		PMSharedData.totalGameSpins = res.game_spins != null ? int.Parse(res.game_spins) : 0;
		PMSharedData.spinID = res.spin_id;

		unfinishedFeature = res.unfinished_feature;
		unfinishedSugarFrenzy = res.unfinished_sugar_frenzy;
		unfinishedGambleSS = res.unfinished_gamble;

		if (res.unfinished_gamble != null)
		{
			PMSharedData.finishPreviousSpinGamble = res.unfinished_gamble.spin_id;
			PMGamble.gambleHistory = res.unfinished_gamble.gamble_history;
			PMGamble.gambleCard = res.unfinished_gamble.gamble_card;
			PMGamble.gambleFinished = res.unfinished_gamble.finished;
		}
		else
		{
			PMSharedData.finishPreviousSpinGamble = null;
			PMGamble.gambleHistory = null;
			PMGamble.gambleFinished = false;
		}

		server_paylines = res.paylines;
		PlayerBetLines.server_bets = res.valid_line_bets;
		lastSpinStop = res.stop_stops;
		PMSharedData.currentReels = PMSharedData.pendingReels = res.stop_reels;

		if (res.bundle != null)
		{
			var update = new Dictionary<string, PMBundleLoader.BundleData>();
			update.Add(PMGameInfo.GameInfo.Data[gameShortName].GameName, res.bundle);
			PMBundleLoader.Update(update, true, true);
		}

		if (PMSharedData.currentReels != null)
		{
			PMSharedData.reelsPending.Value = true;
			yield return StartCoroutine(GetReelsData(PMSharedData.currentReels));
		}

		// The game's own fields are read before the session counts as started.
		if (onResult != null)
			onResult(result);

		var paytableHandler = PMGameInfo.GameInfo.GetGamePaytableHandler(gameShortName);
		if (paytableHandler != null)
			yield return StartCoroutine(paytableHandler(this, PMGameInfo.GameInfo.GetGameURL(gameShortName, "paytable")));

		if (onSuccess != null)
			onSuccess();
	}

	/// <summary>
	/// Gives every reelset of the game the paytable that the session loaded.
	/// </summary>
	public virtual void ApplyPaytablesSS()
	{
		PMCore.ForEachReelset(PMSharedData.GetAllReelsets(), reelset =>
		{
			var payouts = reelset.GetComponent<PayoutManager>();
			if (payouts != null)
				payouts.UpdateFromServer();
			return true;
		});
	}

	/// <summary>
	/// Restores a feature that the session reported unfinished; games with features override it.
	/// </summary>
	public virtual void ResumeUnfinishedFeatureSS()
	{
	}

	public virtual void ResumeUnfinishedSugarFrenzy()
	{
	}
}
