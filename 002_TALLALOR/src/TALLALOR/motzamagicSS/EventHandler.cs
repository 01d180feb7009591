using UnityEngine;
using System;

namespace TALLALOR.motzamagicSS
{
	/// <summary>
	/// MotzaMagic handler. It swallows MW1 subs, which are not reelset substitutions here.
	/// </summary>
	public class EventHandler : WhopperReelsEventHandler<Gameplay, Screens, GameNetwork>
	{
		public override bool ProcessSub(Reelset reelset, SubsGameNetwork.SubTriple sub)
		{
			if (sub.symbol == "MW1")
			{
				//# not an actual sub on the reelset - return true to prevent issues
				return true;
			}
			
			//# call base method like normal
			return base.ProcessSub(reelset, sub);
		}
	}
}
