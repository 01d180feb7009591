using UnityEngine;

namespace TALLALOR.flyinghorseSS
{
	/// <summary>
	/// Game screens override.
	/// </summary>
	public class Screens : PMBaseScreens
	{ }
}
