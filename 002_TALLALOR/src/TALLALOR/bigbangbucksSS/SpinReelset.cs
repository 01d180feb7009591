namespace TALLALOR.bigbangbucksSS {
    /// <summary>
    /// Binds the default spin reelset to this game's Gameplay.
    /// </summary>
    public class SpinReelset : DefaultSpinReelset<Gameplay> { }
}
