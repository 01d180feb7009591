/*
 * Plays a screen transition while a component is shown or hidden. It renders the whole scene into
 * a shared before texture, then toggles or creates the target, then renders again into an after
 * texture for subclass hooks. Update runs this as a state machine over frames: one capture per
 * frame, then Initialize once, then Render each frame until renderDone is set, while FixedUpdate
 * calls UpdateTransition. DrawBefore paints the before image over the screen to hide the switch.
 * At the end it re-shows an entering target, destroys its own hierarchy and runs
 * onTransitionCompleted.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

[PMRegisterBase(true)]
public class PMTransition:PMComponent {

	public Action onTransitionCompleted;

	protected enum PMTransitionDirection { PM_TransitionIn, PM_TransitionOut }

	/// <summary>
	/// Shared by every transition instance; InitBuffers creates them once at screen size and later
	/// transitions reuse them.
	/// </summary>
	protected static RenderTexture after;
	protected static RenderTexture before=null;

	public PMComponent objectInstance;

	Material maskMaterial;
	bool beforeCaptured = false;
	bool afterCaptured = false;
	bool captureDone = false;
	bool allDone = false;
	bool firstFrame = false;

	protected bool renderDone = false;
	protected PMTransitionDirection direction;

	protected Camera renderCamera;
	protected UIStretch resizer;
	private Action objectInitializer;
	PMComponent objectPrefab;
	
	public static void InitBuffers() {

		if (before != null && after != null) {
			return;
		}

		int w = Screen.width;
		int h = Screen.height;
		
		if(before == null) {
			before = RenderTexture.GetTemporary(w, h, 24);
			before.name = "before_buffer";
			if (before.useMipMap) {
				before.useMipMap = false;
			}
			
			before.wrapMode = TextureWrapMode.Clamp;
		}
		
		if(after == null) {
			after = RenderTexture.GetTemporary(w, h, 24);
			after.name = "after_buffer";
			if (after.useMipMap) {
				after.useMipMap = false;
			}
			
			after.wrapMode = TextureWrapMode.Clamp;
		}
	}
	
	/// <summary>
	/// Renders each enabled camera in an active hierarchy into target, lowest depth first, so later
	/// cameras draw over earlier ones. Each camera's own targetTexture is restored afterwards.
	/// </summary>
	public static void RenderToRT(RenderTexture target) {	
		Camera[] cameras = (Camera[])FindObjectsOfType(typeof(Camera));
		SortedDictionary<float, Camera> orderedCameras = new SortedDictionary<float, Camera>();
		
		foreach (Camera cam in cameras) {
			if (cam.enabled && cam.gameObject.activeInHierarchy) {
				float depth = cam.depth;
				// Depth ties are nudged so the SortedDictionary keys stay unique: two cameras at
				// depth 0 get keys 0 and 0.001.
				while (orderedCameras.ContainsKey(depth)) {
					depth += 0.001f;
				}
				orderedCameras.Add(depth, cam);
			}
		}
		
		foreach (KeyValuePair<float, Camera> pair in orderedCameras) {
			Camera cam = pair.Value;
			RenderTexture prev = cam.targetTexture;
			
			cam.targetTexture = target;
			cam.Render();
			cam.targetTexture = prev;
		}
	}

	protected override void Awake () {
		base.Awake();
		InitBuffers();
		
		maskMaterial = new Material(Shader.Find("TransitionMask"));
	}

	public override void OnDestroy() {
		SafeDestroy(maskMaterial);
		base.OnDestroy();
	}

	/// <summary>
	/// Draws the before texture with the mask material as a full-screen quad in orthographic 0..1
	/// space. Because it runs after an end-of-frame wait, it covers what the cameras drew that
	/// frame.
	/// </summary>
	void DrawBefore() {

		maskMaterial.mainTexture = before;

		GL.PushMatrix();
		GL.LoadOrtho();

		maskMaterial.SetPass(0);
		GL.Begin(GL.QUADS);
		GL.TexCoord2(0f, 0f); GL.Vertex3(0f, 0f, 0.1f);
		GL.TexCoord2(1f, 0f); GL.Vertex3(1f, 0f, 0.1f);
		GL.TexCoord2(1f, 1f); GL.Vertex3(1f, 1f, 0.1f);
		GL.TexCoord2(0f, 1f); GL.Vertex3(0f, 1f, 0.1f);
		GL.End();

		GL.PopMatrix();
	}
	
	void ShowBefore() {
		if (objectInstance != null && objectInstance.gameObject.activeSelf) {
			objectInstance.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// An active instance is hidden (out) and an inactive one is shown (in). With no instance, the
	/// initializer builds one (in).
	/// </summary>
	void ShowAfter() {
		
		if (objectInstance != null) {
			
			objectInstance.usingTransition = true;
			if (objectInstance.gameObject.activeSelf) {
				objectInstance.gameObject.SetActive(false);
				direction = PMTransitionDirection.PM_TransitionOut;
				
			} else {
				objectInstance.gameObject.SetActive(true);
				direction = PMTransitionDirection.PM_TransitionIn;
			}
		} else if (objectInitializer != null) {
			objectInitializer();
			direction = PMTransitionDirection.PM_TransitionIn;
		}
	}

	/// <summary>
	/// Runs at the end of the first frame: capture the before image, switch the scene to its after
	/// state, then cover it with the before image.
	/// </summary>
	IEnumerator CaptureBefore() {
		yield return new WaitForEndOfFrame();
		RenderToRT(before);
		beforeCaptured = true;

		ShowAfter();

		DrawBefore();
	}
	
	
	/// <summary>
	/// The scene now shows the after state, so this capture completes both images. The target is
	/// then deactivated, so only the captured images are seen.
	/// </summary>
	IEnumerator CaptureAfter() {
		
		yield return new WaitForEndOfFrame();
		RenderToRT(after);
		afterCaptured = true;
		captureDone = true;
		
		firstFrame = true;
		SetupRender();
		
		ShowBefore();
		
		DrawBefore();
	}

	/// <summary>
	/// Setting renderDone ends the render loop. The base version sets it on its first call, so
	/// without an override the transition ends after one Render.
	/// </summary>
	public virtual void Render() {
		renderDone = true;
	}
	
	public virtual void UpdateTransition() {
		
	}
	
	public virtual void Initialize() {

	}
	
	public bool CanRender() {
		return captureDone;
	}

	/// <summary>
	/// Builds a camera that sees only layer 31, draws after the scene cameras (depth 1024) and
	/// clears depth only. It then moves the transition hierarchy onto that layer and stretches this
	/// object to fill the camera.
	/// </summary>
	void SetupRender() {
		
		GameObject go = new GameObject("Camera");
		go.transform.parent = transform.parent;
		go.transform.localScale = new Vector3(1f, 1f, 1f);
		
		renderCamera = go.AddComponent<Camera>();
		renderCamera.cullingMask = 1 << 31;
		renderCamera.depth = 1<<10;
		renderCamera.clearFlags = CameraClearFlags.Depth;
		renderCamera.orthographic = true;
		renderCamera.orthographicSize = 1f;
		renderCamera.nearClipPlane = -2;
		renderCamera.farClipPlane = 2;
		
		go.AddComponent<UICamera>();
		
		resizer = gameObject.AddComponent<UIStretch>();
		resizer.uiCamera = renderCamera;
		resizer.style = UIStretch.Style.Both;
		
		gameObject.AddComponent<BoxCollider>();

		PMCore.SetLayerRecursively(transform.parent.gameObject, 31);
	}

	/// <summary>
	/// The first call after capture only runs Initialize and keeps the before image up. Later calls
	/// run Render and, once it reports done, reactivate an entering target and set allDone.
	/// </summary>
	IEnumerator RenderTransition() {

		if (firstFrame) {
			yield return new WaitForEndOfFrame();
			Initialize();
			DrawBefore();
			firstFrame = false;
			yield break;
		} else {
			Render();
		}
			

		if (renderDone) {

			yield return new WaitForEndOfFrame();

			if (objectInstance != null && direction == PMTransitionDirection.PM_TransitionIn) {
				objectInstance.gameObject.SetActive(true);
				objectInstance.TransitionCompleted();
			}

			allDone = true;
		}
	}

	/// <summary>
	/// Tears down the whole Transition_ root built by New before running the callback.
	/// </summary>
	IEnumerator DestroyTransition() {
		yield return new WaitForEndOfFrame();
		if (transform && transform.parent) {
			SafeDestroy(transform.parent.gameObject);
			SafeDestroy(gameObject);
		}
		
		if (onTransitionCompleted != null) {
			// If the callback's target object has been destroyed the callback is skipped with a
			// warning; a static callback has no target and runs.
			if(onTransitionCompleted.Target is UnityEngine.Object target && target.isNull())
			{
				Debug.LogWarning("Transition completed target is null");
				yield break;
			}
			onTransitionCompleted();
		}
	}

	/// <summary>
	/// Checks run in priority order: finishing, then rendering, then capturing. Each capture takes
	/// its own frame, because its coroutine sets the flag only at end of frame.
	/// </summary>
	void Update () {

		if (allDone) {
			StartCoroutine(DestroyTransition());			
			return;
		}

		if (captureDone && ! renderDone) {
			StartCoroutine(RenderTransition());
			return;
		}

		if (!beforeCaptured) {
			StartCoroutine(CaptureBefore());
		} else if (!afterCaptured){
			StartCoroutine(CaptureAfter());
		}
	}

	void FixedUpdate() {
		if (captureDone && !renderDone) {
			UpdateTransition();
		}
	}

	void CreateInstance<ObjectType>() where ObjectType:PMComponent {
		if (objectPrefab != null) {
			objectInstance = PMComponent.GetInstance<PMComponent>(objectPrefab);
		} else {
			objectInstance = PMComponent.GetInstance<ObjectType>();
		}
		
		objectInstance.usingTransition = true;
	}
	
	/// <summary>
	/// The root carries a UIRoot fixed at 768 pixels high. The component sits on a child, so
	/// SetupRender can parent its camera beside it.
	/// </summary>
	static TransitionType New<TransitionType>() where TransitionType:PMTransition {
		GameObject go = new GameObject("Transition_"+typeof(TransitionType).Name);
		UIRoot root = go.AddComponent<UIRoot>();
		root.scalingStyle = UIRoot.Scaling.FixedSize;
		root.manualHeight = 768;
		GameObject trans = new GameObject("Transition");
		trans.transform.parent = go.transform;
		return trans.AddComponent<TransitionType>();
	}
	
	/// <summary>
	/// The instance is not made here: CreateInstance runs later inside ShowAfter, from prefab if
	/// one is given, otherwise by type.
	/// </summary>
	public static TransitionType CreateTransition<TransitionType,ObjectType>(ObjectType prefab=null) where TransitionType:PMTransition where ObjectType:PMComponent {
		TransitionType t = PMTransition.New<TransitionType>();
		t.objectInitializer = t.CreateInstance<ObjectType>;
		t.objectPrefab = prefab;
		
		PMComponent.CheckModal(prefab != null ? prefab.GetType() : typeof(ObjectType));
		
		return t;
	}

	public static TransitionType CreateTransition<TransitionType>(PMComponent objectInstance) where TransitionType:PMTransition {
		TransitionType t = PMTransition.New<TransitionType>();
		t.objectInstance = objectInstance;
		return t;
	}

	public static TransitionType CreateTransition<TransitionType>(Action initializer) where TransitionType:PMTransition {
		TransitionType t = PMTransition.New<TransitionType>();
		t.objectInitializer = initializer;
		return t;
	}
}
