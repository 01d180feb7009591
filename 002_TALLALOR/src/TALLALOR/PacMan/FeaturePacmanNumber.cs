/*
 * Keeps world rotation at identity each physics step, cancelling any parent rotation.
 */
using UnityEngine;

namespace TALLALOR.PacMan
{
	public class FeaturePacmanNumber : MonoBehaviour
	{

        void FixedUpdate()
        {
            transform.rotation = Quaternion.identity;
        }
	}
}
