/*
 * Binds WhopperGameplay to motzamagicSS's own Screens and GameNetwork types.
 */
using UnityEngine;

namespace TALLALOR.motzamagicSS
{
	public class Gameplay : WhopperGameplay<Screens, GameNetwork>
	{
		
	}
}
