using UnityEngine;

namespace TALLALOR.flyinghorseSS
{
	/// <summary>
	/// Spin reelset override.
	/// </summary>
	public class SpinReelset : DefaultSpinReelset<Gameplay>
	{ }
}
