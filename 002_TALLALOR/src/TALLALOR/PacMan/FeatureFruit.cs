/*
 * Declares an empty MonoBehaviour with no fields or behaviour.
 */
using UnityEngine;

namespace TALLALOR.PacMan
{
	public class FeatureFruit : MonoBehaviour
	{
	}
}
