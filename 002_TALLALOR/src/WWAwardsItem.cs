/*
 * Fills one award row. The icon comes from an atlas sprite, or else from a copy of the prefab's
 * spritename/Objects child placed under the row's Prefab child. Then the labels, counts and won
 * flag are set, and coin or star items are hidden for values of zero or less.
 */
using UnityEngine;

public class WWAwardsItem : PMAwardsItem
{
    public override void UpdateAwardItem(string name, UIAtlas atlas, GameObject awardListPrefab, string spritename, float coins, int stars, string label2, bool won)
    {
        // The atlas wins when both are given, and with both null no icon is set.
        if (atlas != null)
        {
            Transform icon = transform.FindChild("Icon");
            icon.GetComponent<UISprite>().atlas = atlas;
            icon.GetComponent<UISprite>().spriteName = spritename;   
        }
        else if (awardListPrefab != null)
        {
            // An empty or null sprite name logs an error and skips the prefab, but the labels
            // below are still filled.
            if (string.IsNullOrEmpty(spritename))
            {
                Debug.LogError("Empty sprite name");
            }
            else
            {
                Transform p = transform.FindChild("Prefab");
                Debug.Log(spritename);
                // A prefab with no child of that name, or one without "Objects", is logged.
                Transform objects = awardListPrefab.transform.FindChild(spritename + "/Objects");
                if (objects != null)
                {
                    InstantiatePrefab(objects.gameObject, p);
                }
                else
                {
                    Debug.LogError("Award prefab not found: " + spritename);
                }
            }
        }

        transform.FindChild("Label1").GetComponent<UILabel>().text = name;
        transform.FindChild("Label2").GetComponent<UILabel>().text = label2;

        // The else branch only sets text and never reactivates hidden items.
        if (coins <= 0)
        {
            transform.FindChild("Coins").gameObject.SetActive(false);
            transform.FindChild("CoinsBack").gameObject.SetActive(false);
        }
        else
        {
            // Example: 1234567 shows as 1,234,567 with the culture's group separator, and 1234.6
            // rounds to 1,235.
            transform.FindChild("Coins").GetComponent<UILabel>().text = coins.ToString("###,###,##0");
        }

        if (stars <= 0)
        {
            transform.FindChild("Stars").gameObject.SetActive(false);
            transform.FindChild("StarsBack").gameObject.SetActive(false);
        }
        else
        {
            transform.FindChild("Stars").GetComponent<UILabel>().text = string.Empty + stars;
        }
        this.won = won;
    }
}
