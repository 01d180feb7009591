using UnityEngine;

namespace TALLALOR.flyinghorseSS
{
	/// <summary>
	/// Gamble play override.
	/// </summary>
	public class PlayGamble : PMPlayGamble<Screens>
	{ }
}
