namespace TALLALOR.bigbangbucksSS {
    /// <summary>
    /// Binds the base gameplay to this game's screens and network.
    /// </summary>
    public class Gameplay : BaseGameplay<Screens, GameNetwork> { }
}
