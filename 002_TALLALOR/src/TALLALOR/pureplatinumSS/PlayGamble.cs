/*
 * Binds PMPlayGamble to this game's Screens type and adds nothing else.
 */
using UnityEngine;

namespace TALLALOR.pureplatinumSS
{
    public class PlayGamble : PMPlayGamble<Screens>
    {
    }
}
