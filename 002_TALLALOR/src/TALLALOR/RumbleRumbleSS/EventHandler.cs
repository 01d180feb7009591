/*
 * Binds SweetZoneEventHandler to this game's Gameplay, Screens and GameNetwork types, with no
 * members.
 */
using UnityEngine;

namespace TALLALOR.RumbleRumbleSS
{
    public class EventHandler : SweetZoneEventHandler<Gameplay, Screens, GameNetwork>
    {
    }
}
