/*
 * King cat event handling, tied to its gameplay, screens and network.
 */
using UnityEngine;

namespace TALLALOR.kingcatSS
{
	public class EventHandler : SweetZoneEventHandler<Gameplay, Screens, GameNetwork>
	{
	}
}
