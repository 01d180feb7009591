using System.Collections.Generic;

/// <summary>
/// Returns the game scene's reelsets (PMSharedData.GetAllReelsets / GetAllActiveReelsets).
/// </summary>
public delegate List<Reelset> FetchReelsets();
