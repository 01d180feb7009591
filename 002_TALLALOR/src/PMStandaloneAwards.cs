using UnityEngine;

/// <summary>
/// The awards list on a screen of its own (a game's awards counter opens it); its prefab holds the
/// PMAwardsDialog that fills the rows.
/// </summary>
[PMPrefab("prefabs/Awards/StandaloneAwards")]
[PMRegisterBase(true)]
[PMModalComponent(true)]
public class PMStandaloneAwards : PMComponent
{
}
