/*
 * Binds BaseGameplay to this game's Screens and GameNetwork types and declares no members, so all
 * behavior is inherited.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GplateType = System.Collections.Generic.List<System.Collections.Generic.List<string>>;
using RuleDict = System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>;
using FeatureData = System.Collections.Generic.Dictionary<string, System.Object>;

namespace TALLALOR.safarisunsetSS
{
    public class Gameplay : BaseGameplay<Screens, GameNetwork>
    {
    }
}
