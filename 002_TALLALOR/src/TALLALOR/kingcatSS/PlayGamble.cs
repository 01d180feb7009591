/*
 * Declares an empty PlayGamble per namespace, each binding PMPlayGamble to its own namespace's
 * Screens type.
 */
using UnityEngine;
using TALLALOR.kingcatSS;
namespace TALLALOR.kingcatSS
{
	public class PlayGamble : PMPlayGamble<Screens>{}
}
namespace TALLALOR.mayangoldSS
{
	public class PlayGamble : PMPlayGamble<Screens>{}
}
namespace TALLALOR.motzamagicSS
{
	public class PlayGamble : PMPlayGamble<Screens>{}
}
