/*
 * Fetches and applies server paytables for a game with a main reelset and feature reelsets.
 * `GetPaytableSS` stores the main paytable in the static `PayoutManager.server_payouts` and the
 * feature one in `featurePaytable`. `ApplyPaytablesSS` then points that static at the matching
 * table before each reelset's `UpdateFromServer` call, and clears it afterwards.
 */
using System.Collections;

/// <summary>
/// Network communications for a simple feature game.
/// </summary>
public class FeatureGameNetwork : BaseGameNetwork
{
    public class FTPaytableResponse
    {
        public class PaytableData
        {
            public PMNetworkGame.PaytableContent game_paytable;
            public PMNetworkGame.PaytableContent feature_paytable;
        }

        public PaytableData paytable;
    }

    public static PMNetworkGame.PaytableContent featurePaytable;

    public static IEnumerator GetPaytableSS(PMNetwork netObj, string paytableURL)
    {
        FTPaytableResponse result = null;

        yield return netObj.StartCoroutine(netObj.TalkToServer<FTPaytableResponse>(paytableURL, null, null, (value) => { result = value; }));

        // With a null response neither stored paytable changes.
        if (result != null)
        {
            PayoutManager.server_payouts = result.paytable.game_paytable;
            featurePaytable = result.paytable.feature_paytable;
        }
    }

    public override void ApplyPaytablesSS()
    {
        PMNetworkGame.PaytableContent content = PayoutManager.server_payouts;

        var reelsets = ((IDefaultGameplay)PMComponent.GetInstance("DefaultGameplay")).GetReelsets();

        foreach (Reelset reelset in reelsets)
        {
            // Only the reelset named "Reelset" gets the main paytable; any other name gets the
            // feature paytable.
            if (reelset.gameObject.name == "Reelset")
            {
                PayoutManager.server_payouts = content;
            }
            else
            {
                PayoutManager.server_payouts = featurePaytable;
            }

            reelset.GetComponent<PayoutManager>().UpdateFromServer();
        }

        PayoutManager.server_payouts = null;
    }
}
