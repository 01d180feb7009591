/*
 * Network layer for the free-game feature. It posts feature spins, copies the raw reply into a
 * WWFeatureSpinResponse so the base pipeline still receives feature_subs, and turns those
 * substitutions into featureSubs for WWEventHandler. On the first feature spin, or on resuming a
 * feature with no spins played, it sets the free-game count and splits it into three bottle values
 * for WWWitchesRichesFeature. GameURLSS maps request types to this game's server script paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TALLALOR;

public class WWNetwork : FeatureGameNetwork {

	/// <summary>
	/// Set to null when the response isn't a WWFeatureSpinResponse, and to an empty list when
	/// feature_subs is absent; WWEventHandler treats these two cases differently.
	/// </summary>
	public List<SubTriple> featureSubs = null;

	/// <summary>
	/// One substitution: the symbol name to place at a given reel and position.
	/// </summary>
	public class SubTriple {
		public int reel;
		public int pos;
		public string symbol;
	}

	public class WWFeatureSpinResponseRaw {
		public SSSpinData res;
		public class SSSpinData : PMNetworkGame.SSSpinResponse.SSSpinData {
			public Dictionary<string, object> feature_subs;
		}
	}

	public class WWFeatureSpinResponse : PMNetworkGame.SSSpinResponse {
		public Dictionary<string, object> feature_subs;
	}

	public override IEnumerator AddFeature (Action onSuccess) {
		// Plays a symbol animation on the first active reelset and calls onSuccess after 3.5 s.
		PMSharedData.GetAllActiveReelsets()[0].AnimateSymbol(12, -1, -1);
		yield return new WaitForSeconds(4f - 0.5f);
		onSuccess();
	}

	protected override IEnumerator PostFeatureSpinToServerSS(WWWForm form, Reelset r, Action<PMNetworkGame.SSSpinResponse> result) {
		WWFeatureSpinResponseRaw resraw = null;
		WWFeatureSpinResponse res = null;
		// A null reply leaves res null, and result receives null.
		form.AddField("feature_id", featureID);
		yield return StartCoroutine(TalkToServer<WWFeatureSpinResponseRaw>(PMNetworkGame.GetGameURL("feature_spin"), form, "Failed to send spin info. Null response from server", v => resraw = v));
		if (resraw != null) {
			res = new WWFeatureSpinResponse();
			res.res = resraw.res;
			res.feature_subs = resraw.res.feature_subs;
		}
		result(res);
	}

	/// <summary>
	/// Values that aren't dictionaries are skipped. Each remaining entry must hold keys "0" and "1"
	/// as boxed ints and "2" as the symbol name, or the lookup and the unboxing casts throw. Null
	/// data gives an empty list, not null.
	/// </summary>
	void ProcessFeatureSubs (Dictionary<string, object> data) {
		featureSubs = new List<SubTriple>();
		if (data == null) {
			return;
		}
		foreach (KeyValuePair<string, object> kvp in data) {
			Dictionary<string, object> sub = kvp.Value as Dictionary<string, object>;
			if (sub == null) {
				continue;
			}
			SubTriple s = new SubTriple();
			s.reel = (int)sub["0"];
			s.pos = (int)sub["1"];
			s.symbol = sub["2"] as string;
			featureSubs.Add(s);
		}
	}

	protected override void CustomProcessFeatureSS(Reelset reelset, PMNetworkGame.SSSpinResponse result) {
		// Only on the first feature spin, when spins_done is zero, are the free games set and the
		// bottle values filled.
		if (result.res.feature != null && int.Parse(result.res.feature["spins_done"] as string) == 0) {
			PMSharedData.freeGames = int.Parse(result.res.feature["spins_left"] as string);
			PopulateWitchesRiches(result.res.feature);
		}
		// A response of another type clears featureSubs, so no substitutions carry over from an
		// earlier spin.
		var rs = result as WWFeatureSpinResponse;
		if (rs == null) {
			featureSubs = null;
			return;
		}
		ProcessFeatureSubs(rs.feature_subs);
	}

	void PopulateWitchesRiches (Dictionary<string, object> feature) {
		int spins = PMSharedData.freeGames;
		// Splits freeGames into three parts, and the third takes the rest. With 10 spins, if
		// Random.Range(2, 5) returns 3, the first part is min(8, max(1, 3)) = 3, leaving 7;
		// Random.Range(2, 3) is 2, so the second is min(6, 3) = 3, leaving 4 for the third. The
		// three parts always add back to the original count, which Close sums.
		WWWitchesRichesFeature.spinValues[0] = Mathf.Min(spins - 2, Mathf.Max(1, (spins / UnityEngine.Random.Range(2, spins / 2))));
		spins -= WWWitchesRichesFeature.spinValues[0];
		WWWitchesRichesFeature.spinValues[1] = Mathf.Min(spins - 1, Mathf.Max(1, (spins / UnityEngine.Random.Range(2, spins / 2))));
		spins -= WWWitchesRichesFeature.spinValues[1];
		WWWitchesRichesFeature.spinValues[2] = spins;
		// The server sends each bottle's multiplier ("2,1,1"), and pays the feature's wins at their sum.
		WWWitchesRichesFeature.multiplierValues = Array.ConvertAll((feature["multipliers"] as string).Split(','), int.Parse);
	}

	protected override void CustomResumeFeature () {
		base.CustomResumeFeature();
		// Values must be numeric strings, or int.Parse throws.
		PMSharedData.freeGames = int.Parse(PMNetworkGame.unfinishedFeature["spins_left"] as string);
		// A resumed feature with no spins played fills the bottle values again, as a first spin
		// would.
		if ((PMNetworkGame.unfinishedFeature["spins_done"] as string) == "0") {
			PopulateWitchesRiches(PMNetworkGame.unfinishedFeature);
		}
		// Stored substitutions are reloaded only when the resumed feature has the key.
		if (PMNetworkGame.unfinishedFeature.ContainsKey("feature_subs")) {
			ProcessFeatureSubs(PMNetworkGame.unfinishedFeature["feature_subs"] as Dictionary<string, object>);
		}
	}

	/// <summary>
	/// Because it is static and declared new, this method is reached only through WWNetwork, not
	/// the base type. An unknown type returns null.
	/// </summary>
	public new static string GameURLSS(string type)
	{
		switch (type)
		{
			case "spin": return "games/witchy_wins/spin.php";
			case "feature_spin": return "games/witchy_wins/feature_spin.php";
			case "awards": return "games/witchy_wins/get_awards.php";
			case "paytable": return "games/witchy_wins/paytable.php";
			case "start_session": return "games/witchy_wins/game_session.php";
			case "gamble_spin": return "games/witchy_wins/spin_gamble.php";
			case "gamble_finish": return "games/witchy_wins/spin_gamble_finish.php";
		}
		return null;
	}
}
