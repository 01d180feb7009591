/*
 * Binds SweetZoneEventHandler to this game's Gameplay, Screens and GameNetwork types.
 */
namespace TALLALOR.bigbangbucksSS
{
    public class EventHandler : SweetZoneEventHandler<Gameplay, Screens, GameNetwork> { }
}
