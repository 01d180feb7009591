/*
 * Drives a symbol's legacy Animation and Animator playback and swaps its lit and unlit object
 * sets. Animate and ResetAnimation flip the shared animated flag and push the real work to the end
 * of the frame through coroutines. AnimateNow flips the toggleState objects, restarts each clip at
 * a speed chosen by position, and sets pendingPlay. ResetNow and OnEnable read pendingPlay to undo
 * that flip or to freeze the clips again. Start either poses clips at frame zero or holds them
 * frozen at speed zero.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SymbolController : MonoBehaviour {

	public GameObject cameraSet;
	public Vector2 cameraOffset;
	public List<GameObject> lightOnObjects;
	public List<GameObject> lightOffObjects;
	public List<GameObject> toggleState;
	public List<GameObject> playAnimation;
	public List<float> animationSpeed;
	public bool sampleFirstFrame;
	public bool canReset;
	public bool forcePrewarm;
	private bool animated;
	private bool pendingPlay;
	[HideInInspector]
	public Reelset owner;
	[HideInInspector]
	public int rID;
	[HideInInspector]
	public int sID;

	private bool lightIsOn = true;

	/// <summary>
	/// sampleFirstFrame wins; the prewarm runs only when it is false and reset or forcePrewarm is
	/// on.
	/// </summary>
	public virtual void Start(){
		if(sampleFirstFrame){
			SampleFirstFrame();
		}else if(CanReset() || forcePrewarm){
			PrewarmAnimation();
		}
	}

	/// <summary>
	/// On re-enable, if no animation started since the last reset, a full reset runs; otherwise
	/// pendingPlay is cleared and the clips are frozen at their start.
	/// </summary>
	void OnEnable(){
		if(CanReset()){
			ResumeAnimations();
		}
	}

	void SampleFirstFrame(){
		// Skipped once Animate has been called, so it never overwrites the pose of a clip that is
		// already playing.
		if(animated)	return;
		
		foreach(GameObject g in playAnimation){
			if(g && g.GetComponent<Animation>()){
				g.GetComponent<Animation>().clip.SampleAnimation(g, 0);
			}
		}
	}

	void PrewarmAnimation(){
		foreach(GameObject g in playAnimation){
			// Objects inactive in the hierarchy are left untouched. The Animator branch expects a
			// state named "Default" on layer 0.
			if(g && g.gameObject.activeInHierarchy){
				if(g.GetComponent<Animation>()){
					g.GetComponent<Animation>().Play();
					// Playing and then setting speed to zero holds the clip on its first frame.
					g.GetComponent<Animation>()[g.GetComponent<Animation>().clip.name].speed = 0f;
				}else{
					Animator anim = g.GetComponent<Animator>();
					anim.Play("Default", 0, 0);
					anim.speed = 0;
				}
			}
		}
	}

	void ResumeAnimations(){
		if(!pendingPlay){
			ResetNow ();
			return;
		}
		pendingPlay = false;

		PrewarmAnimation();
	}

	/// <summary>
	/// Each object is inverted, so two calls restore the original states; ResetNow depends on this
	/// to undo AnimateNow's flip.
	/// </summary>
	void ToggleObjectStates(){
		foreach(GameObject g in toggleState){
			if(g){
				g.SetActive(!g.activeSelf);
			}
		}
	}

	protected virtual void AnimateNow(){
		ToggleObjectStates();

		// c counts only non-null entries, so speeds pair with the nth non-null object, not the
		// list position: playAnimation [A, null, B] with speeds [2, 0.5] plays A at 2 and B at
		// 0.5, and any object past the end of the speed list plays at 1.
		int c = 0;
		foreach(GameObject g in playAnimation){
			if(!g)	continue;
			if(g.GetComponent<Animation>()){
				g.GetComponent<Animation>().Rewind();
				g.GetComponent<Animation>().Play();	
				if(c < animationSpeed.Count){
					g.GetComponent<Animation>()[g.GetComponent<Animation>().clip.name].speed = animationSpeed[c];
				}else{
					g.GetComponent<Animation>()[g.GetComponent<Animation>().clip.name].speed = 1f;
				}
				
			}else{
				Animator anim = g.GetComponent<Animator>();
				anim.Play("Default", 0, 0);
				if(c < animationSpeed.Count){
					anim.speed	 = animationSpeed[c];
				}else{
					anim.speed = 1;
				}
			}
			c++;
		}

		// Marks that toggleState was flipped, which ResetNow and ResumeAnimations read.
		pendingPlay = true;
	}
	
	protected virtual void ResetNow(){
		foreach(GameObject g in playAnimation){
			if(!g)	continue;
			if(g.GetComponent<Animation>()){
				g.GetComponent<Animation>().Rewind();
				g.GetComponent<Animation>()[g.GetComponent<Animation>().clip.name].speed = 0f;
			}else{
				Animator anim = g.GetComponent<Animator>();
				anim.speed = 0;
				anim.Play("Default", 0, 0);
			}
		}
		// The flip is undone only when AnimateNow has run since the flag was last cleared.
		if(pendingPlay){
			ToggleObjectStates();
		}

		LightOn();
	}

	/// <summary>
	/// Both coroutines wait for the end of the frame before touching the animations.
	/// </summary>
	IEnumerator AnimateLater(){
		yield return new WaitForEndOfFrame();
		AnimateNow();
	}
	IEnumerator ResetLater(bool stop){
		yield return new WaitForEndOfFrame();
		ResetNow();
	}

	public virtual bool CanReset(){
		return canReset;
	}
	
	//animate the symbol
	public void Animate(){
		// A second Animate before a reset does nothing, because the flag is already set.
		if(!animated){
			animated = true;
			StartCoroutine(AnimateLater());
		}
	}
	//stop the animation and revert to 1st frame
	public void ResetAnimation(bool stop = true){
		// Does nothing unless Animate has run since the last reset.
		if(animated){
			animated = false;
			StartCoroutine(ResetLater(stop));
		}
	}

	public virtual void Hide(){
		// Parks the symbol far back along local z instead of deactivating it.
		transform.localPosition = new Vector3(0,0,-10000);
	}

	public virtual void LightOn(){
		// lightIsOn starts true, so the first LightOn is a no-op and the objects keep their scene
		// states until LightOff runs.
		if(lightIsOn) return;
		foreach(GameObject g in lightOnObjects){
			g.SetActive(true);
		}
		foreach(GameObject g in lightOffObjects){
			g.SetActive(false);
		}
		lightIsOn = true;
	}

	public virtual void LightOff(){
		if(!lightIsOn) return;
		foreach(GameObject g in lightOnObjects){
			g.SetActive(false);
		}
		foreach(GameObject g in lightOffObjects){
			g.SetActive(true);
		}
		lightIsOn = false;
	}

	/// <summary>
	/// Empty here; subclasses may override it.
	/// </summary>
	public virtual void UpdateTransform(Transform t, Vector3 move, Reelset r){

	}
	
}
