/// <summary>
/// An action on one reelset for PMCore.ForEachReelset; returning false stops the loop.
/// </summary>
public delegate bool ReelsetAction(Reelset reelset);
