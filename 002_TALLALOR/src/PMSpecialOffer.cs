using UnityEngine;
using System.Collections;

/// <summary>
/// An offer dialog: when it may show at all, it waits for the other dialogs and the reels, then
/// activates and holds other modals back until it is released.
/// </summary>
[PMRegisterBase(true)]
public class PMSpecialOffer : PMComponent
{
	protected virtual void Start()
	{
		if (!CanActivateDialog())
		{
			Release();
			return;
		}

		StartCoroutine(Activate());
	}

	IEnumerator Activate()
	{
		yield return StartCoroutine(WaitForOthers());
		OnActivateDialog();
	}

	protected virtual bool CanActivateDialog()
	{
		return true;
	}

	protected virtual IEnumerator WaitForOthers()
	{
		while (ModalExists)
			yield return new WaitForSeconds(0.5f);
	}

	protected virtual void OnActivateDialog()
	{
		BlockModal = true;
	}

	public override void Release()
	{
		BlockModal = false;
		base.Release();
	}
}
