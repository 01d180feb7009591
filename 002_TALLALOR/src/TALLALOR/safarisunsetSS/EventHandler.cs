/*
 * Binds BaseEventHandler to this game's Gameplay, Screens and GameNetwork types, with no members.
 */
using UnityEngine;

namespace TALLALOR.safarisunsetSS
{
    public class EventHandler : BaseEventHandler<Gameplay, Screens, GameNetwork>
    {
    }
}
