using UnityEngine;
using System.Linq;

/// <summary>
/// The mini-game bonus, offered when the server says it is ready: playing claims it for the first
/// mini game the server lists and shows the outcome, which the bonus multiplier raises.
/// </summary>
[PMPrefab("prefabs/MiniGameBonus/MiniGameBonus")]
public class PMMiniGameBonus : PMSpecialOffer
{
	public UILabel outcomeLabel;

	bool playing;

	public static void Offer(PMSharedData.MiniGameBonusData data)
	{
		if (data != null && data.ready && !InstanceExists<PMMiniGameBonus>())
			GetInstance<PMMiniGameBonus>(true, true);
	}

	protected override bool CanActivateDialog()
	{
		var data = PMSharedData.miniBonusData.Value;
		return data != null && data.ready && data.games != null && data.games.Count > 0;
	}

	void Play()
	{
		if (playing || !BlockModal)
			return;

		playing = true;
		StartCoroutine(PMNetwork.Instance.ClaimMiniGameBonus(PMSharedData.miniBonusData.Value.games.Keys.First(), outcome =>
		{
			outcomeLabel.text = outcome + " x" + MiniGamesMultiplier.currentMultiplier.Value;
			DelayedRelease(2f);
		}));
	}
}
