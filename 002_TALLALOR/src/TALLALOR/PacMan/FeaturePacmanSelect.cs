/*
 * Reports a click on this object to PacmanFeature.SelectPacman, passing the inspector-set
 * selectionID.
 */
using UnityEngine;

namespace TALLALOR.PacMan
{
	public class FeaturePacmanSelect : MonoBehaviour
	{

        public int selectionID;

        void OnClick()
        {
            PMComponent.GetInstance<PacmanFeature>(true, true).SelectPacman(selectionID);    
        }
	}
}
