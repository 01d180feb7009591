/*
 * Overrides PlaceStickySymbols only to call the base version, so placement matches
 * WhopperReelsEventHandler.
 */
using UnityEngine;

namespace TALLALOR.wildfirerichesSS
{
    public class EventHandler : WhopperReelsEventHandler<Gameplay, Screens, GameNetwork>
    {
        protected override void PlaceStickySymbols(Reelset reelset)
        {
            base.PlaceStickySymbols(reelset);
        }
    }
}
