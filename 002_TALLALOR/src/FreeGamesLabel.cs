/*
 * Shows the free games remaining, or extra free games won, on a child label, rebuilding the text
 * every fixed update. While `extraGames` is positive and shown, the count of extra games won
 * replaces the remaining count, and an optional dialog instance mirrors the number. Otherwise the
 * dialog is destroyed and the label shows the shared free games count.
 */
using UnityEngine;

[PMRegisterBase(true)]
public class FreeGamesLabel : PMComponent
{
    /// <summary>
    /// Raised by the event handler when extra games are won and reset to 0 after a delay; any
    /// positive value switches the label to extra-games mode.
    /// </summary>
    public int extraGames;

    public bool useCapitals;

    public bool showExtraGames = true;

    public bool appendDescription = true;

    public GameObject extraGamesDialog;

    protected UILabel label;
    protected UILabel extraLabel;
    protected GameObject extraGamesInstance;

    void Start()
    {
        // The first child must carry the `UILabel`.
        label = transform.GetChild(0).GetComponent<UILabel>();
    }

    protected virtual void GetExtraGamesDialog()
    {
        extraGamesInstance = InstantiatePrefab(extraGamesDialog, transform);

        // The dialog prefab needs a child named "VALUE" with a `UILabel` to mirror the number.
        extraLabel = extraGamesInstance.transform.FindChild("VALUE").GetComponent<UILabel>();
    }

    protected virtual void UpdateLabelText()
    {
        if (extraGames > 0 && showExtraGames)
        {
            label.text = string.Empty + extraGames;

            if (extraGamesDialog)
            {
                if (!extraGamesInstance)
                {
                    GetExtraGamesDialog();
                }

                extraLabel.text = label.text;
            }

            if (appendDescription)
            {
                label.text += useCapitals
                    ? " EXTRA FREE GAMES WON"
                    : " Extra Free Games Won";
            }
        }
        else
        {
            if (extraGamesInstance)
            {
                SafeDestroy(extraGamesInstance);
                extraGamesInstance = null;
            }

            label.text = string.Empty + PMSharedData.freeGames;

            if (appendDescription)
            {
                // Singular only for exactly one, e.g. 1 gives "1 Free Game Remaining" and 3 gives
                // "3 FREE GAMES REMAINING" with capitals.
                label.text += useCapitals
                    ? " FREE GAME" + (PMSharedData.freeGames == 1 ? string.Empty : "S") + " REMAINING"
                    : " Free Game" + (PMSharedData.freeGames == 1 ? string.Empty : "s") + " Remaining";
            }
        }
    }

    /// <summary>
    /// Public so other code can force a refresh; calls `Start` first when the label is not found
    /// yet, so a call before Unity's own `Start` still works.
    /// </summary>
    public void FixedUpdate()
    {
        if (label == null)
        {
            Start();
        }
        UpdateLabelText();
    }
}
