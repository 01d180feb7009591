/*
 * Flying horse gameplay, built from its Screens and GameNetwork.
 */
using UnityEngine;

namespace TALLALOR.flyinghorseSS
{
	public class Gameplay : BaseGameplay<Screens, GameNetwork>
	{ }
}
