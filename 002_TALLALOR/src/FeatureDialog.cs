using UnityEngine;
using System.Collections;

/// <summary>
/// Intro dialog that waits, hides its second child, captures the rendered screen into a texture and
/// then reveals its first child.
/// </summary>
public class FeatureDialog : PMFeatureDialog
{
	public AudioClip swapSound;
	
	public Material captureMaterial;
	
	public GameObject captureObject;
	
	//# texture holding the captured screen
	private RenderTexture captureTexture;
	
	/// <summary>
	/// Divisor applied to the screen aspect ratio. On a 1920x1080 screen, 1.777 / 0.5606 gives an x
	/// scale of about 3.17.
	/// </summary>
	private float scaleFactor = 0.5605511f;
	
	
	protected override void Start()
	{
		//# stop any playing sounds
		PMMusicSource.instance.StopSound(-1);
		
		// A transition hides the dialog while it captures, which stops its coroutines, so the
		// reveal then starts once the transition has completed. Started before base.Start, but
		// its first step is a two-second wait, so the base setup runs first.
		if (!usingTransition)
			TransitionCompleted();
		
		//# call base implementation
		base.Start();
	}
	
	public override void TransitionCompleted()
	{
		StartCoroutine(CaptureAndEnable());
	}
	
	private IEnumerator CaptureAndEnable()
	{
		// The second child must be hidden before the end-of-frame wait, so it is absent from the
		// captured image.
		yield return new WaitForSeconds(2f);
		
		//# hide the second child before capturing
		transform.GetChild(1).gameObject.SetActive(false);
		
		//# wait until the frame is rendered
		yield return new WaitForEndOfFrame();
		
		//# stretch the capture object to the screen's aspect ratio
		captureObject.transform.localScale = new Vector3((float)Screen.width / (float)Screen.height / scaleFactor, 1f, 1f);
		
		//# render the screen into a texture and show it on the capture material
		captureTexture = RenderTexture.GetTemporary(Screen.width, Screen.height, 24);
		// The temporary texture is assigned to the material and never released here, so it stays
		// alive for as long as the material shows it.
		PMTransition.RenderToRT(captureTexture);
		captureMaterial.mainTexture = captureTexture;
		
		//# show the first child
		transform.GetChild(0).gameObject.SetActive(true);
		
		PMMusicSource.instance.PlayOneShot(swapSound, 1f);
	}
}
