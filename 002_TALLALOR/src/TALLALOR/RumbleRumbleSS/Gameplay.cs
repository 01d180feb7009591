/*
 * Binds BaseGameplay to this game's Screens and GameNetwork types and declares no members, so
 * every gameplay behavior comes from BaseGameplay.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TALLALOR;
using ConfigDict = System.Collections.Generic.List<System.Collections.Generic.List<int>>;
using GplateType = System.Collections.Generic.List<System.Collections.Generic.List<string>>;
using RuleDict = System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>;
using FeatureData = System.Collections.Generic.Dictionary<string, System.Object>;



namespace TALLALOR.RumbleRumbleSS
{
    public class Gameplay : BaseGameplay<Screens, GameNetwork>
    {
    }
}
