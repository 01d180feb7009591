/*
 * Attaches the event handler type to the Sugar Frenzy screen's reelset and relinks that reelset.
 * It then adds the reelset to the gameplay's reelsets so it is handled alongside the main reels.
 */
using UnityEngine;

namespace TALLALOR.SugarFrenzySS {

	[PMRegisterBase(true)]
	public class SugarFrenzyInstantiator<EventHandlerType, GameplayType, ScreensType> : PMComponent, ISugarFrenzyInstantiator 
		where EventHandlerType : ReelsetEventHandler
		where GameplayType : DefaultGameplay<ScreensType> 
		where ScreensType : PMBaseScreens 
	{
		
		public void InstantiateSugarFrenzy() {
			
			SugarFrenzyFeature sugar = PMComponent.GetInstance<SugarFrenzyFeature>(PMComponent.GetInstance<ScreensType>().sugarFrenzyScreen);
			sugar.mainReelset.gameObject.AddComponent<EventHandlerType>();
			sugar.mainReelset.UpdateLinks();
			PMComponent.GetInstance<GameplayType>().reelsets.Add(sugar.mainReelset);
		}
	}
}
