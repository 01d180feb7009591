/*
 * Reacts to the first click only: stops the pop-in tween, then plays pop-out with a delayed
 * release, or without pop-out fades straight out.
 */
using UnityEngine;

[PMPrefab("prefabs/MysteryJackpotWon/MysteryJackpotInfo")]
public class PMMysteryJackpotInfo : PMComponent
{
	public iTweenEvent popIn;
	public iTweenEvent popOut;
	private bool canClick = true;

	private void OnClick()
	{
		if(!canClick)
			return;
		canClick = false;
		popIn.enabled = false;
		if(popOut)
		{
			popOut.enabled = true;
			DelayedRelease(4);
		}
		else
			ReleaseWithTransition<PMFadeTransition>(0);
	}
}
