/*
 * Extends PMBaseScreens with the PacmanFeature reference that SpinReelset hands to GetInstance.
 */
using UnityEngine;

namespace TALLALOR.PacMan
{
    public class Screens : PMBaseScreens
    {
        public PacmanFeature featureScreen;
    }
}
