/*
 * Binds PMPlayGamble to this game's Screens type and adds nothing else.
 */
using UnityEngine;

namespace TALLALOR.PacMan
{
    public class PlayGamble : PMPlayGamble<Screens>
    {
    }
}
