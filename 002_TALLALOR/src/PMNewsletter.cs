using UnityEngine;
using System.Collections;

/// <summary>
/// The newsletter offer, made once a player connected to Facebook logs in without having opted in:
/// opting in earns the bonus the server names.
/// </summary>
[PMPrefab("prefabs/Newsletter/Newsletter")]
public class PMNewsletter : PMSpecialOffer
{
	public UILabel bonusLabel;

	public static void Offer(string playerID)
	{
		if (!string.IsNullOrEmpty(playerID) && !InstanceExists<PMNewsletter>())
			GetInstance<PMNewsletter>(true, true);
	}

	protected override bool CanActivateDialog()
	{
		return PMSharedData.connectedToFB && !PMSharedData.newsletterActive;
	}

	protected override void OnActivateDialog()
	{
		base.OnActivateDialog();
		bonusLabel.text = PMSharedData.newsletterBonus;
	}

	void OptIn()
	{
		if (BlockModal)
			StartCoroutine(SignUp());
	}

	IEnumerator SignUp()
	{
		yield return StartCoroutine(PMNetwork.Instance.NewsletterOptIn());
		Release();
	}
}
