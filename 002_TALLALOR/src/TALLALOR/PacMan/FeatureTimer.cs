/*
 * Counts a UILabel down from time, one step per PacmanFeature.WaitSeconds(1) call, then calls
 * EndGame once the count reaches zero.
 */
using UnityEngine;
using System.Collections;

namespace TALLALOR.PacMan
{
	public class FeatureTimer : PMComponent
	{
        public int time = 15;

        void Start() 
        {
            GetComponent<UILabel>().text = time.ToString();
            StartCoroutine(UpdateTime());
		}
	
        IEnumerator UpdateTime()
        {
            // A starting time of zero or less skips the loop, so EndGame runs during Start.
            while (time > 0)
            {
                yield return StartCoroutine(GetInstance<PacmanFeature>(true, true).WaitSeconds(1f));
                time--;
                GetComponent<UILabel>().text = time.ToString();
            }

            GetInstance<PacmanFeature>(true, true).EndGame();
        }
	}
}
