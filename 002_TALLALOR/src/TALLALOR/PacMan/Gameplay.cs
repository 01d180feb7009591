/*
 * Adapts the shared gameplay flow for PacMan: the feature is prepared and started by activating
 * the spin reelset with labels hidden, and highscore, coin and coin-fountain triggers are all
 * switched off.
 */
using UnityEngine;

namespace TALLALOR.PacMan
{
    public class Gameplay : BaseGameplay<Screens, GameNetwork>
    {
        protected override void BeforeInitFeature()
        {
            BlockModal = false;
            PMComponent.GetInstance<BaseSpinReelset>(true, true).Activate();

            SetLabelContent(false);
        }
        protected override void StartFeature()
        {
            SetLabelContent(false);
            BlockModal = false;
            PMComponent.GetInstance<BaseSpinReelset>(true, true).Activate();
            // Activate comes before Spin so the reelset is live before its first feature spin.
            PMComponent.GetInstance<BaseSpinReelset>(true, true).Spin();
        }
        protected override bool CanTriggerHighscore()
        {
            return false;
        }
        protected override bool CanTriggerCoins()
        {
            return false;
        }
        protected override bool CanTriggerCoinFountain()
        {
            return false;
        }
    }
}
