/*
 * Shows the low-funds offer once while the static flag stays set, only outside the lobby, and only
 * after reelsets load and no modal or queued award remains; activation sets BlockModal and Release
 * clears it.
 */
using UnityEngine;
using System.Collections;

[PMPrefab("prefabs/LowFunds/LowFundsDialog")]
public class PMLowFundsDialog : PMSpecialOffer
{
	public static bool showedLowFunds = false;

	protected override void Start()
	{
		if(showedLowFunds)
		{
			Release();
			return;
		}

		showedLowFunds = true;

		base.Start();
	}

	protected override bool CanActivateDialog()
	{
		return PMCore.ActiveSceneName != PMSharedData.LobbyScene;
	}

	protected override IEnumerator WaitForOthers()
	{
		yield return StartCoroutine(PMCore.WaitForReelsets());
		// Polls every half second rather than every frame.
		while(ModalExists || PMAward.QueuedAwards > 0)
		{
			yield return new WaitForSeconds(0.5f);
		}
	}

	protected override void OnActivateDialog()
	{
		BlockModal = true;
		transform.FindChild("Background").GetComponent<Collider>().enabled = true;
	}
	public override void Release()
	{
		BlockModal = false;
		base.Release();
	}
}
