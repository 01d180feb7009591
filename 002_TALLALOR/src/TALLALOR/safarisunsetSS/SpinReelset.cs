/*
 * Binds DefaultSpinReelset to this game's Gameplay type and overrides nothing.
 */
using UnityEngine;

namespace TALLALOR.safarisunsetSS
{
    public class SpinReelset : DefaultSpinReelset<Gameplay>
    {       
    }
}
