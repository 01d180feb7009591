/*
 * Button handler that flips the shared autoplay flag. Turning it on starts a spin and gives the
 * button its pressed sprite; turning it off restores the normal sprite. Awake caches the button's
 * original sprite names for that swap.
 */
using UnityEngine;

public class ToggleAutoplay : PMComponent {

	private string normalSprite;
	private string pressedSprite;

	protected override void Awake(){
		base.Awake();
		normalSprite = GetComponent<UIImageButton>().normalSprite;
		pressedSprite = GetComponent<UIImageButton>().pressedSprite;
	}

	private void OnClick(){
		PMSharedData.autoPlay = !PMSharedData.autoPlay;
		if(PMSharedData.autoPlay){
			GetInstance<BaseSpinReelset>(true, true).Spin();
			// Checked again after Spin, so the pressed look is applied only if the flag is still
			// set.
			if(PMSharedData.autoPlay){
				GetComponent<UIImageButton>().normalSprite = pressedSprite;
				GetComponent<UIImageButton>().hoverSprite = pressedSprite;
				transform.FindChild("Background").GetComponent<UISprite>().spriteName = pressedSprite;
			}
		}else{
			GetComponent<UIImageButton>().normalSprite = normalSprite;
			GetComponent<UIImageButton>().hoverSprite = normalSprite;
			transform.FindChild("Background").GetComponent<UISprite>().spriteName = normalSprite;
		}
	}

}
