/*
 * Handles the Mr substitution before deferring to WhopperReelsEventHandler. A Mr sub whose cell
 * already targets Mr is accepted unchanged; otherwise the cell is retargeted to MW1_Mr. Either
 * way, it returns true.
 */
using UnityEngine;

namespace TALLALOR.pureplatinumSS
{
    public class EventHandler : WhopperReelsEventHandler<Gameplay, Screens, GameNetwork>
    {
        public override bool ProcessSub(Reelset reelset, SubsGameNetwork.SubTriple sub)
        {
            if (sub.symbol == "Mr") 
            {
                if (reelset.GetTargetSymbolID(sub.reel, sub.pos) == reelset.symbols.GetSymbolID("Mr"))
                {
                    return true;
                }

                reelset.SetTargetReelItem(sub.reel, sub.pos, reelset.symbols.GetSymbolID("MW1_Mr"), true);
                return true;
            }

            return base.ProcessSub(reelset, sub);
        }

        protected override bool AnimateConvertingSymbols(Reelset reelset)
        {
            bool wentBonkers = reelset.AnimateSymbol(reelset.symbols.GetSymbolID("MW1_Mr"), -1, -1);
            // The base animation runs even when MW1_Mr animated, and true is returned if either
            // call animated anything.
            bool animatedSubs = base.AnimateConvertingSymbols(reelset);
            return wentBonkers || animatedSubs;
        }
    }
}
