/*
 * Ends the gamble and keeps the current win, either from a click on this button or from the
 * OnClick that ResetData sends at the win cap. FinishGamble clears the pending bet, refreshes the
 * balance and locks the hotspots and this button. FinishAndRelease then reports the finish to the
 * server when online and releases PMGamble.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PMGambleKeepWin : PMComponent
{
    private void OnClick()
    {
        StartCoroutine(FinishGamble());
    }
    
    public IEnumerator FinishGamble()
    {
        PMGamble owner = PMComponent.GetInstance<PMGamble>();

        if (!PMSharedData.gameTypeSS)
        {
            owner.updateBalance = true; // when gamble is released, update player balance
        }
        // remove pending bet on gamble finish
        PMSharedData.pendingBet = 0;

        PMSharedData.instantBalance = false;
        PMSharedData.playerBalance.UpdateListeners();
        owner.SetHotspotsState(false); 
        GetComponent<UIImageButton> ().IsInactive = true;
        yield return StartCoroutine(FinishAndRelease());
    }

    protected virtual IEnumerator FinishAndRelease()
    {
        yield return 0;
        if (PMNetwork.Instance.online)
        {
            if (!PMSharedData.gameTypeSS)
                // Exit the gamble and update balance online
                yield return StartCoroutine(PMNetwork.Instance.GambleFinish());
            else
                yield return StartCoroutine(PMNetwork.Instance.GambleFinishSS());
        }
        // In SS games the win is zeroed here after the server call. Releasing the instance then
        // runs PMGamble.OnDestroy.
        if (PMSharedData.gameTypeSS)
        {
            PMSharedData.pendingWinSS = 0;
            PMSharedData.playerWin.Value = 0;
        }
        PMComponent.ReleaseInstance<PMGamble>();
    }
}
