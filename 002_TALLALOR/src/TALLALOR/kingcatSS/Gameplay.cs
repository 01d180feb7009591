/*
 * King cat gameplay, built from its Screens and GameNetwork.
 */
using UnityEngine;

namespace TALLALOR.kingcatSS
{
	public class Gameplay : BaseGameplay<Screens, GameNetwork>
	{ }
}
