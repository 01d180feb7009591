/*
 * Gives kingcatSS, mayangoldSS and motzamagicSS each their own empty Screens class deriving from
 * PMBaseScreens.
 */
using UnityEngine;
using TALLALOR.kingcatSS;
using TALLALOR.mayangoldSS;
using TALLALOR.motzamagicSS;
namespace TALLALOR.kingcatSS
{
	public class Screens : PMBaseScreens{}
}
namespace TALLALOR.mayangoldSS
{
	public class Screens : PMBaseScreens{}
}
namespace TALLALOR.motzamagicSS
{
	public class Screens : PMBaseScreens{}
}
