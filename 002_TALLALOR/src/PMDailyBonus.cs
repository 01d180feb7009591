using UnityEngine;
using System.Collections;

/// <summary>
/// The daily (loyalty) bonus, offered when the server says it is ready: the day and its coins. The
/// first day is collected as the daily bonus; further days in a row as the incremental bonus, which
/// the day's multiplier raises. The coins arrive in the reply's balance.
/// </summary>
[PMPrefab("prefabs/DailyBonus/DailyBonus")]
public class PMDailyBonus : PMSpecialOffer
{
	public UILabel dayLabel;
	public UILabel coinsLabel;

	bool claiming;

	public static void Offer(PMSharedData.DailyBonusData data)
	{
		if (data != null && data.ready && !InstanceExists<PMDailyBonus>())
			GetInstance<PMDailyBonus>(true, true);
	}

	protected override bool CanActivateDialog()
	{
		return PMSharedData.dailyBonusData.Value != null && PMSharedData.dailyBonusData.Value.ready;
	}

	protected override void OnActivateDialog()
	{
		base.OnActivateDialog();

		var data = PMSharedData.dailyBonusData.Value;
		string day = (data.days_consecutive + 1).ToString();
		string coins, multiplier;
		dayLabel.text = "Day " + day;
		// The claim pays the day's coins times the day's multiplier.
		if (data.multipliers == null || !data.multipliers.TryGetValue(day, out multiplier))
			multiplier = "1";
		coinsLabel.text = data.coins != null && data.coins.TryGetValue(day, out coins) ? (float.Parse(coins, System.Globalization.CultureInfo.InvariantCulture) * float.Parse(multiplier, System.Globalization.CultureInfo.InvariantCulture)).ToString() : string.Empty;
	}

	void Collect()
	{
		if (claiming || !BlockModal)
			return;

		claiming = true;
		StartCoroutine(Claim());
	}

	IEnumerator Claim()
	{
		if (PMSharedData.dailyBonusData.Value.days_consecutive > 0)
			yield return StartCoroutine(PMNetwork.Instance.ClaimIncrementalBonus(null));
		else
			yield return StartCoroutine(PMNetwork.Instance.ClaimDailyBonus());

		Release();
	}
}
