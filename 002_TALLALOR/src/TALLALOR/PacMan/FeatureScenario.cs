/*
 * Inspector-set values with no logic: a dot total, ghosts eaten and two flags.
 */
using UnityEngine;

namespace TALLALOR.PacMan
{
	public class FeatureScenario : MonoBehaviour
	{
        public int totalDots;
	    public int ghostsEaten;
	    public bool firstPlace;
        public bool jackpot;
	}
}
