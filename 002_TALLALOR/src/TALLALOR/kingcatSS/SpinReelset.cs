/*
 * Declares an empty SpinReelset per namespace; Gameplay resolves to the enclosing namespace's own
 * class before any imported one.
 */
using UnityEngine;
using TALLALOR.kingcatSS;
using TALLALOR.mayangoldSS;
using TALLALOR.motzamagicSS;
namespace TALLALOR.kingcatSS
{
	public class SpinReelset : DefaultSpinReelset<Gameplay>{}
}
namespace TALLALOR.mayangoldSS
{
	public class SpinReelset : DefaultSpinReelset<Gameplay>{}
}
namespace TALLALOR.motzamagicSS
{
	public class SpinReelset : DefaultSpinReelset<Gameplay>{}
}
