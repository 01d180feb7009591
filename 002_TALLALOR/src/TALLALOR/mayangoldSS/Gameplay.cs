/*
 * Binds WhopperGameplay to this namespace's Screens and GameNetwork, adding nothing.
 */
using UnityEngine;

namespace TALLALOR.mayangoldSS
{
	public class Gameplay : WhopperGameplay<Screens, GameNetwork>
	{
		
	}
}
