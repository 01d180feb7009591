/*
 * Drives a SpriteSheet every fixed step, in the editor too. Start makes the renderer's shared
 * material the sheet's template, which recounts the frames. FixedUpdate then advances the frame by
 * animSpeed, wraps or clamps it against MaxFrames, and applies the whole frame to the UITexture's
 * material when there is one, else to the renderer's material.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SpriteSheetAnimation : MonoBehaviour {
	
	#region Variables
	
	public float frame;
	
	private UITexture uiTexture;

	public float animSpeed = 0.5f;
	
	public bool loop = true;
	
	[SerializeField]
	private SpriteSheet anim = new SpriteSheet();
	#endregion
	
	#region Unity Methods
	
	void Start() {
		if(GetComponent<Renderer>() != null)
			anim.material = GetComponent<Renderer>().sharedMaterial;
		uiTexture = GetComponent<UITexture>();

	}
	
	void FixedUpdate () {
		// With zero speed, the current frame is simply reapplied each step, so a frame set from
		// outside is shown as it is.
		if(animSpeed == 0) {
			anim.SetCurrentFrame(uiTexture != null ? uiTexture.material : GetComponent<Renderer>().material, (int)frame);
			return;
		}
		float oldFrame = frame;
		frame += animSpeed;
		if(loop){
			frame = PMCore.FMOD(frame, anim.MaxFrames);
		}
		else {
			frame = Mathf.Max(0, Mathf.Min(anim.MaxFrames-1, frame));
			// The completion message is sent only on the step that moves the frame onto the first
			// or last frame.
			if(oldFrame != frame) {
				if(frame == anim.MaxFrames-1 || frame == 0) {
					SendMessage("OnSpriteAnimationCompleted", SendMessageOptions.DontRequireReceiver);
				}
			}
		}
		anim.SetCurrentFrame(uiTexture != null ? uiTexture.material : GetComponent<Renderer>().material, (int)frame);
	}
	
	#endregion
}
