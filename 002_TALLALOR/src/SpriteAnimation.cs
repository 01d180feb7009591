/*
 * Each fixed step advances a float frame counter by animSpeed, wrapping it when looping and
 * clamping it to 0..maxFrames-1 otherwise, then passes its whole part to the UITiledSprite on the
 * same object. The sprite is marked changed only when that whole frame differs. Without looping,
 * reaching either end sends OnSpriteAnimationCompleted.
 */
using UnityEngine;

public class SpriteAnimation : MonoBehaviour {

	public float frameID;
	public float animSpeed = 0.25f;

	public int maxFrames = 1;
	public bool loop = true;

	void FixedUpdate () {
		float oldFrame = frameID;
		frameID += animSpeed;
		if(loop) {
			frameID = PMCore.FMOD(frameID, maxFrames);
		}
		else {
			frameID = Mathf.Max(0, Mathf.Min(maxFrames-1, frameID));
			// The message is sent only on the step that moves the frame onto an end, not on later
			// steps where the clamp holds it there.
			if(oldFrame != frameID) {
				if(frameID == maxFrames-1 || frameID == 0) {
					gameObject.SendMessage("OnSpriteAnimationCompleted", SendMessageOptions.DontRequireReceiver);
				}
			}
		}
		UITiledSprite sprite = GetComponent<UITiledSprite>();
		int newFrame = (int)frameID;
		if(sprite.frameID != newFrame) {
			sprite.frameID = newFrame;
			sprite.MarkAsChanged();
		}
	}
}
