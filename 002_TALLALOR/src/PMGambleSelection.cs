/*
 * A hotspot that stakes the current win on one colour or suit. OnClick blocks a second pick and
 * starts SelectOutcome. SelectOutcome reads the drawn card from PMSharedData.nextGamble, which a
 * local weighted pick fills when offline and a server call when online. The card shows at once,
 * while the history, Win and Lose coroutines wait for PMGamble.ResultDelay. A win multiplies
 * playerWin and then either resets for another pick or finishes the gamble; a loss zeroes the win
 * and dismisses the screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[PMRegisterBase(true)]
public class PMGambleSelection : PMComponent
{
    public enum SelectionType
    {
        Select_Red,
        Select_Black,
        Select_Hearts, 
        Select_Diamonds,
        Select_Clubs,
        Select_Spades
    }
    
    public SelectionType selection;
    
    private IEnumerator Lose(float delay)
    {
        if (delay > 0) yield return new WaitForSeconds(delay);
        PMGamble owner = PMComponent.GetInstance<PMGamble>();
        PMMusicSource.instance.PlayOneShot(owner.gambleLostSound, 1f);
        // Zeroing the streak and the win before Dismiss leaves nothing to keep when the screen is
        // released.
        PMGamble.winsInARow = 0;
        PMSharedData.playerWin.Value = 0;

        StartCoroutine(owner.Dismiss());
    }
    
    private IEnumerator Win(float multiplier, float delay)
    {
        if (delay > 0) yield return new WaitForSeconds(delay);
        PMGamble owner = PMComponent.GetInstance<PMGamble>();
        PMMusicSource.instance.PlayOneShot(owner.gambleWonSound, 1f);
        PMGamble.winsInARow++;
        
        Transform btn = owner.transform.FindChild(owner.keepWinButton);
        btn.GetComponent<UIImageButton>().IsInactive = false;

        // A colour pays 2 and a suit pays 4, so a win of 10 becomes 20 or 40.
        PMSharedData.playerWin.Value *= multiplier;

        // When gambleFinished is set, the gamble ends one second after this win, as if keep-win
        // had been pressed.
        if (PMGamble.gambleFinished)
        {
            yield return new WaitForSeconds(1);
            StartCoroutine(PMComponent.GetInstance<PMGambleKeepWin>().FinishGamble());
        }
        else
        {
            StartCoroutine(owner.Reset());
        }
    }
    
    private IEnumerator AddHistory(PMGambleSelection.SelectionType result, float delay)
    {
        if (delay > 0) yield return new WaitForSeconds(delay);
        PMComponent.GetInstance<PMGamble>().AddHistory(result);
    }
    
    private IEnumerator SelectOutcome()
    {
        // The whole current win is the stake.
        float bet = PMSharedData.playerWin;
        string playerChoice = string.Empty;
        string choiceType = string.Empty;
        
        switch (selection)
        {
            case SelectionType.Select_Black:
                playerChoice = "B";
                choiceType = "colours";
                break;
            case SelectionType.Select_Red:
                playerChoice = "R";
                choiceType = "colours";
                break;
            case SelectionType.Select_Clubs:
                playerChoice = "C";
                choiceType = "suits";
                break;
            case SelectionType.Select_Spades:
                playerChoice = "S";
                choiceType = "suits";
                break;
            case SelectionType.Select_Diamonds:
                playerChoice = "D";
                choiceType = "suits";
                break;
            case SelectionType.Select_Hearts:
                playerChoice = "H";
                choiceType = "suits";
                break;
        }
        
        // The last round's card is cleared, so a request that fails or is skipped shows no card.
        PMSharedData.nextGamble = null;

        // Offline outcome
        if (!PMNetwork.Instance.online)
        {
            // Probability array: each suit equally likely
            string[] Outcome = { "H", "D", "C", "S" };
            // With four equally weighted suits, a colour pick wins half the time at 2x and a suit
            // pick wins a quarter of the time at 4x.
            float[] Probability = { 0.25f, 0.25f, 0.25f, 0.25f };
            // Select the next outcome
            PMSharedData.nextGamble = PMCore.WeightedSelection<string>(Outcome, Probability);
        }
        // Online outcome: check
        else if (!PMSharedData.gameTypeSS)
        {
            // Online, the server call is expected to set PMSharedData.nextGamble; without it the
            // switch below gives the choice back.
            yield return StartCoroutine(PMNetwork.Instance.GambleWin(bet, choiceType, playerChoice, null, null));
        }
        else
        {
            yield return StartCoroutine(PMNetwork.Instance.GambleWinSS(bet, choiceType, playerChoice, null, null));
        }

        PMGamble gamble = PMComponent.GetInstance<PMGamble>();
        // History, Win and Lose all get the same delay, so they take effect together after the
        // card is shown.
        float delay = gamble.ResultDelay();

        Debug.Log("Outcome: " + PMSharedData.nextGamble);

        // Switch for the next outcome
        switch (PMSharedData.nextGamble)
        {
            // hearts
            case "H":
                gamble.ShowResult ("turn_hearts");
                StartCoroutine (AddHistory(SelectionType.Select_Hearts, delay));
                // Hearts and diamonds count as red, and clubs and spades as black.
                if (selection == SelectionType.Select_Hearts || selection == SelectionType.Select_Red)
                    StartCoroutine(Win(selection == SelectionType.Select_Red ? 2 : 4, delay));
                else
                    StartCoroutine(Lose(delay));
                break;
            // diamonds
            case "D":
                gamble.ShowResult ("turn_diamonds");
                StartCoroutine (AddHistory(SelectionType.Select_Diamonds, delay));
                if (selection == SelectionType.Select_Diamonds || selection == SelectionType.Select_Red)
                    StartCoroutine(this.Win(selection == SelectionType.Select_Red ? 2 : 4, delay));
                else
                    StartCoroutine(this.Lose(delay));
                break;
            // clubs
            case "C":
                gamble.ShowResult ("turn_clubs");
                StartCoroutine (AddHistory(SelectionType.Select_Clubs, delay));
                if (selection == SelectionType.Select_Clubs || selection == SelectionType.Select_Black)
                    StartCoroutine(this.Win(selection == SelectionType.Select_Black ? 2 : 4, delay));
                else
                    StartCoroutine(this.Lose(delay));
                break;
            // spades
            case "S":
                gamble.ShowResult ("turn_spades");
                StartCoroutine (AddHistory(SelectionType.Select_Spades, delay));
                if (selection == SelectionType.Select_Spades || selection == SelectionType.Select_Black)
                    StartCoroutine(this.Win(selection == SelectionType.Select_Black ? 2 : 4, delay));
                else
                    StartCoroutine(this.Lose(delay));
                break;
            // no card
            default:
                // A null or unknown card resets the round with no win or loss, leaving the stake
                // unchanged.
                StartCoroutine(gamble.Reset());
                break;
        }
    }
    
    private void OnClick()
    {
        PMGamble owner = PMComponent.GetInstance<PMGamble>();
        // alreadySelected blocks further clicks until ResetData clears it for the next round.
        if (owner.alreadySelected)
            return;
        
        owner.alreadySelected = true;
        owner.SetHotspotsState(false);
        GameObject keepWinButton = owner.transform.FindChild(owner.keepWinButton).gameObject;
        // Keep-win stays disabled while the outcome is pending; Win turns it back on.
        keepWinButton.GetComponent<UIImageButton>().IsInactive = true;
        
        PMMusicSource.instance.PlayOneShot(owner.gambleSelectSound, 1f);
        
        StartCoroutine(SelectOutcome());
    }
}
