/*
 * Builds the awards page once at start: the title shows the static game name, then each entry of
 * PMAward.awards gets a row from the prefab, under the grid or else this object, filled with its
 * name, art, coins, stars, description and won flag.
 */
using UnityEngine;

/// <summary>
/// The awards page: a row per award of PMAward.awards, with the game's award art and title.
/// </summary>
public class PMAwardsDialog : PMComponent
{
	/// <summary>
	/// Used as the sprite of any award whose own sprite is empty.
	/// </summary>
	public static string awardSpriteName;
	public static string gameName;
	public static bool getSpriteFromAtlas = true;

	public PMAwardsItem itemPrefab;
	public UIGrid grid;
	public UIAtlas atlas;
	public GameObject awardListPrefab;
	public UILabel titleLabel;

	void Start()
	{
		if (titleLabel)
			titleLabel.text = gameName;

		// With no award list yet or no row prefab, the page shows only its title.
		if (PMAward.awards == null || itemPrefab == null)
			return;

		Transform parent = grid ? grid.transform : transform;

		foreach (var award in PMAward.awards)
		{
			var row = InstantiatePrefab(itemPrefab.gameObject, parent).GetComponent<PMAwardsItem>();
			string sprite = string.IsNullOrEmpty(award.sprite) ? awardSpriteName : award.sprite;
			row.UpdateAwardItem(award.name, getSpriteFromAtlas ? atlas : null, awardListPrefab, sprite, award.coins, award.stars, award.description, award.won);
		}

		if (grid)
			grid.Reposition();
	}
}
