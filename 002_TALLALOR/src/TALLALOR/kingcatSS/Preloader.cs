/*
 * Declares one empty Preloader in each of kingcatSS, mayangoldSS and motzamagicSS, each deriving
 * unchanged from PMLevelLoader.
 */
using UnityEngine;
using TALLALOR.kingcatSS;
using TALLALOR.mayangoldSS;
using TALLALOR.motzamagicSS;
namespace TALLALOR.kingcatSS
{
	public class Preloader : PMLevelLoader{}
}
namespace TALLALOR.mayangoldSS
{
	public class Preloader : PMLevelLoader{}
}
namespace TALLALOR.motzamagicSS
{
	public class Preloader : PMLevelLoader{}
}
