/*
 * When ReleaseInstance of PMFeatureDialog returns true, a spin opens the PacmanFeature screen
 * instead of running the base spin.
 */
using UnityEngine;

namespace TALLALOR.PacMan
{
    public class SpinReelset : DefaultSpinReelset<Gameplay>
    {
        protected override void OnSpin()
        {
            if (PMComponent.ReleaseInstance<PMFeatureDialog>())
            {
                GetInstance<PacmanFeature>(GetInstance<Screens>(true, true).featureScreen);
            }
            else
            {
                base.OnSpin();
            }
        }
    }
}
