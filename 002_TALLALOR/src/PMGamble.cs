/*
 * Runs the card gamble screen, where the current win can be staked on a colour or a suit. Awake
 * binds the value labels to PMSharedData.playerWin, redraws the history row from the static
 * gambleHistory and opens the first pick. PMGambleSelection then drives a round through
 * ShowResult, AddHistory, Reset and Dismiss, and PMGambleKeepWin ends the gamble from the keep-win
 * button. The streak and history are static, so they carry over from one screen instance to the
 * next. OnDestroy gives control back to the reels and the music.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[PMPrefab("screens/Gamble")]
[PMModalComponent(true)]
[PMRegisterBase(true)]
public class PMGamble : PMComponent
{
    public static bool gambling = false;
    /// <summary>
    /// Awake clears this outside SS games; Dismiss and PMGambleKeepWin set it outside SS games.
    /// </summary>
    [HideInInspector]
    public bool updateBalance;

    public bool includeText = false;
    public bool noCommas = true;
    public string redBlackPrefix = "Red/black wins:";
    public string suitPrefix = "Suit wins:";
    
    public string keepWinButton = "KeepWin";
    
    /// <summary>
    /// Newest entry first, keyed by the strings "0", "1" and so on; the values are the suit letters
    /// S, C, D and H.
    /// </summary>
    public static Dictionary<string, string> gambleHistory;
    public static string gambleCard;
    public static bool gambleFinished = false;
    
    public AudioClip gambleWonSound;
    public AudioClip gambleLostSound;
    public AudioClip gambleSelectSound;
    public AudioClip gambleStartSound;
    
    /// <summary>
    /// Count of wins in a row; PMGambleSelection zeroes it on a loss, and ResetData compares it
    /// with maxGambles.
    /// </summary>
    public static int winsInARow = 0;
    
    private static string gambleHint = "CHOOSE A COLOUR OR SUIT "
        + "TO TRY AND INCREASE YOUR WIN";

    /// <summary>
    /// A value of 0 or less means there is no cap on wins in a row.
    /// </summary>
    public int maxGambles;

    [HideInInspector]
    public bool alreadySelected;
    private bool hasCard;

    protected override void Awake()
    {
        base.Awake();
        // True when a Card child exists. It decides whether the result sprite sits under Card and
        // whether the card animation plays.
        hasCard = transform.FindChild("Card");
        // Registering and then firing the listeners fills the labels with the current win straight
        // away.
        PMSharedData.playerWin.RegisterListener(this, UpdateValues);
        PMSharedData.playerWin.UpdateListeners();
        PMSharedData.playerBalance.UpdateListeners();

        FillHistory();
        ResetData();
        if (!PMSharedData.gameTypeSS)
            updateBalance = false;
    }
    
    void Start()
    {
        if(!usingTransition)
            TransitionCompleted();
    }
    
    public override void TransitionCompleted()
    {
        base.TransitionCompleted();
        
        if(gambleStartSound)
            PMMusicSource.instance.PlayOneShot(gambleStartSound, 1f);

        if (PMComponent.InstanceExists<PMPlayerProgress>())
            PMComponent.GetInstance<PMPlayerProgress>().SetProgressText(gambleHint);
    }
    
    protected virtual void UpdateValues(float value)
    {
        // With noCommas, 1234567 shows as 1234567; without it, as 1,234,567. A colour doubles the
        // win and a suit quadruples it, so a win of 50 shows 100 and 200.
        string format = noCommas ? "########0" : "###,###,##0";
        string prefix = string.Empty;
        
        if (includeText)
            prefix = "Gamble Amount:";
        transform.FindChild("GambleValue").GetComponent<UILabel>().text = prefix + PMSharedData.playerWin.ToString(format);
        if (includeText)
            prefix = redBlackPrefix;
        transform.FindChild("RedBlackValue").GetComponent<UILabel>().text = prefix + (PMSharedData.playerWin * 2.0f).ToString(format);
        if (includeText)
            prefix = suitPrefix;
        transform.FindChild("SuitValue").GetComponent<UILabel>().text = prefix + (PMSharedData.playerWin * 4.0f).ToString(format);
    }
    
    public virtual void ShowResult(string newResult)
    {
        GameObject result;
        if (hasCard)
            result = transform.FindChild("Card/Result").gameObject;
        else
            result = transform.FindChild("Result").gameObject;
        result.SetActive (true);
        result.GetComponent<UISprite> ().spriteName = newResult;
        if (hasCard)
        {
            // Rewinding before Play restarts the flip from its first frame even if the last one is
            // still running.
            transform.FindChild("Card").GetComponent<Animation>().Rewind();
            transform.FindChild("Card").GetComponent<Animation>().Play();
        }
    }
    
    protected virtual void ResetResult()
    {
        if (hasCard)
        {
            transform.FindChild("Card/Result").gameObject.SetActive (false);
			// Sampling the clip at time 0 puts the card back in its starting pose without playing
			// it.
			transform.FindChild("Card").GetComponent<Animation>().clip.SampleAnimation(transform.FindChild("Card").gameObject, 0.0f);
        }
        else
        {
            transform.FindChild("Result").gameObject.SetActive (false);
        }
    }
    
    protected virtual float ResetDelay()
    {
        return 1.0f;
    }

    public virtual float ResultDelay()
    {
        return 0.5f;
    }

    protected virtual void ResetData()
    {
        // have we consistently won maxGambles?
        if (maxGambles > 0 && winsInARow == maxGambles)
        {
            // At the cap, the keep-win click is sent on the player's behalf, which ends the
            // gamble; with maxGambles 5, the gamble ends after the fifth win in a row.
            transform.FindChild(keepWinButton).SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            // Otherwise a new pick opens: the selection flag is cleared, the card is hidden,
            // keep-win is enabled and the hotspots are clickable again.
            alreadySelected = false;
            ResetResult();
            transform.FindChild(keepWinButton).GetComponent<UIImageButton>().IsInactive = false;
            SetHotspotsState(true);
        }
    }
    
    public void SetHotspotsState(bool state)
    {
        BoxCollider[] hotspots = transform.FindChild("Hotspots").GetComponentsInChildren<BoxCollider>();
        foreach (BoxCollider hotspot in hotspots)
        {
            hotspot.enabled = state;
        }
    }
    
    public virtual IEnumerator Reset()
    {
        yield return new WaitForSeconds(ResetDelay());
        ResetData();
    }
    
    public virtual IEnumerator Dismiss()
    {
        if (!PMSharedData.gameTypeSS)
        {
            updateBalance = true;
        }

        // The two-second wait leaves the result on screen before the screen is released and the
        // balance and win listeners refresh.
        yield return new WaitForSeconds(2.0f);

        Release();
        PMSharedData.playerBalance.UpdateListeners();
        PMSharedData.playerWin.UpdateListeners();
    }
    
    protected virtual void FillHistory()
    {
        // The row fills from key "0" and stops at the first empty entry, the end of the history or
        // the last child slot. An unknown letter leaves that sprite unchanged.
        if (gambleHistory == null) return;
        Transform historyList = transform.FindChild("History");
        for (int i = 0; i < historyList.childCount; i++)
        {
            if (i == gambleHistory.Count)
                break;
            string item = gambleHistory[i.ToString()];
            if (string.IsNullOrEmpty(item))
                break;
            UISprite sprite = historyList.FindChild("Item" + i).GetComponent<UISprite>();
            switch (item) {
                case "S":
                    sprite.spriteName = "turn_spades_small";
                    break;
                case "C":
                    sprite.spriteName = "turn_clubs_small";
                    break;
                case "D":
                    sprite.spriteName = "turn_diamonds_small";
                    break;
                case "H":
                    sprite.spriteName = "turn_hearts_small";
                    break;
            }
            sprite.MakePixelPerfect();
        }
    }
    
    public void AddHistory(PMGambleSelection.SelectionType item)
    {
        if (gambleHistory != null)
        {
            // Each entry moves one key up, working from the end down so nothing is overwritten
            // before it moves, then the newest goes in at "0". For example, {0:H,1:S} becomes
            // {0:new,1:H,2:S}.
            for (int i = gambleHistory.Count - 1; i >= 0; i--)
            {
                gambleHistory[(i + 1).ToString()] = gambleHistory[i.ToString()];
            }
        }
        else
        {
            gambleHistory = new Dictionary<string, string>();
        }
        switch (item)
        {
            case PMGambleSelection.SelectionType.Select_Hearts:
                gambleHistory["0"] = "H";
                break;
            case PMGambleSelection.SelectionType.Select_Diamonds:
                gambleHistory["0"] = "D";
                break;
            case PMGambleSelection.SelectionType.Select_Clubs:
                gambleHistory["0"] = "C";
                break;
            case PMGambleSelection.SelectionType.Select_Spades:
                gambleHistory["0"] = "S";
                break;
        }
        FillHistory();
    }

    /// <summary>
    /// Gives control back to the reels, resumes the music the gamble paused and clears the gamble
    /// hint only if it is still showing.
    /// </summary>
    public override void OnDestroy() 
    {
        base.OnDestroy();
        gambling = false;
        if (PMMusicSource.instance)
            PMMusicSource.instance.Resume();
        PMSharedData.playerWin.UpdateListeners();

        if (PMComponent.InstanceExists<BaseSpinReelset>())
            PMComponent.GetInstance<BaseSpinReelset>().Activate();

        if (PMComponent.InstanceExists<PMPlayerProgress>())
            if (PMComponent.GetInstance<PMPlayerProgress>().GetProgressText() == gambleHint)
                PMComponent.GetInstance<PMPlayerProgress>().UpdateLevelText(string.Empty);

        // verifyAwards is a static delegate that may be unset, so it is checked for null before
        // the call.
        if (PMAward.verifyAwards != null)
            PMAward.verifyAwards();
	}
}
