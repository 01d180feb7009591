/*
 * Drives the spin button: clicks spin or stop autoplay, and holding the button down starts
 * autoplay. A list of lock checks decides whether the buttons are active. OnClick only sets a
 * flag, which FixedUpdate consumes. FixedUpdate also times a held press, and once it passes one
 * second it enables autoplay, spins, and sets canClick false so the click that comes on release is
 * swallowed. ProcessStateUpdaters runs the registered checks in order. The first one that returns
 * true makes every button inactive; if none does, all buttons become active.
 */
using UnityEngine;

[PMRegisterBase(true)]
public class BaseSpinReelset : PMComponent, IDefaultSpinReelset {
	bool mouseDown;
	float startTime;
	bool updatingState = false;
	bool listChanged;
	public UIImageButton autoplayButton;
	public UIImageButton stopButton;

	protected string normalSprite;
	protected string pressedSprite;
	protected string hoverSprite;
	protected UIImageButton imgBtn;

	bool clicked = false;
	protected bool canClick = true;
	public bool handleAutoplay = true;

	/// <summary>
	/// Shown in TextSmall only when no separate autoplayButton is assigned.
	/// </summary>
	public string autoPlayText = "HOLD FOR\nAUTOPLAY";
	public string stopText = "PRESS TO\nSTOP";
	[HideInInspector] public int commentSpins = 3;

	public virtual void OnClick() {
		clicked = true;
	}

	/// <summary>
	/// canClick is false only when a long press has already started autoplay, so this click is
	/// discarded and canClick is re-armed.
	/// </summary>
	void HandleClick() {
		if (!canClick) {
			canClick = true;
			return;
		}

		if (imgBtn.IsInactive)
			return;

		if (PMSharedData.autoPlay && handleAutoplay) {
			DisableAutoPlay();
		} else {
			Spin();
		}
	}

	/// <summary>
	/// Checked in registration order. selfDestruct records whether each check is removed once it
	/// returns false.
	/// </summary>
	System.Collections.Generic.List<System.Func<bool>> stateUpdaters = new System.Collections.Generic.List<System.Func<bool>>();
	System.Collections.Generic.Dictionary<System.Func<bool>, bool> selfDestruct = new System.Collections.Generic.Dictionary<System.Func<bool>, bool>();

	/// <summary>
	/// running becomes true at the first spinning reelset, after which the callback returns false.
	/// </summary>
	protected virtual void UpdateText() {
		bool running = false;
		PMCore.ForEachReelset(PMSharedData.GetAllReelsets(), reelset => {
			if (reelset.Spinning())
				running = true;
			return !running;
		});

		if (stopButton != null) {
			stopButton.enabled = running;
			imgBtn.enabled = !running;
		} else {
			transform.FindChild("TextBig").GetComponent<UILabel>().text = running ? "STOP" : "SPIN";
			transform.FindChild("TextSmall").gameObject.SetActive(!running);
		}
	}

	public virtual void DisableAutoPlay() {
		PMSharedData.autoPlay = false;

		// Puts back the sprites cached in Start.
		if (autoplayButton != null) {
			autoplayButton.enabled = false;
			imgBtn.enabled = true;
		} else {
			transform.FindChild("TextSmall").GetComponent<UILabel>().text = autoPlayText;
			transform.FindChild("Background").GetComponent<UISprite>().spriteName = normalSprite;
			imgBtn.normalSprite = normalSprite;
			imgBtn.hoverSprite = hoverSprite;
		}
		
		UpdateText();
	}

	public virtual void EnableAutoPlay() {
		PMSharedData.autoPlay = true;

		if (autoplayButton != null) {
			autoplayButton.enabled = true;
			stopButton.enabled = false;
			imgBtn.enabled = false;
		} else {
			transform.FindChild("TextSmall").GetComponent<UILabel>().text = stopText;
			transform.FindChild("TextSmall").gameObject.SetActive(true);
			transform.FindChild("TextBig").GetComponent<UILabel>().text = "AUTO";
			
			// The pressed sprite is used for both normal and hover, so the button looks held down
			// for the whole of autoplay.
			imgBtn.normalSprite = pressedSprite;
			imgBtn.hoverSprite = pressedSprite;
		}
	}

	void OnPress(bool down) {
		if (!handleAutoplay)
			return;

		mouseDown = down;
		if (!PMSharedData.autoPlay && down) {
			startTime = Time.time;
		}
	}

	void FixedUpdate() {
		if (clicked) {
			HandleClick();
			clicked = false;
		}

		if (PMSharedData.autoPlay || !handleAutoplay) {
			return;
		}
		
		// A button that becomes inactive cancels a hold in progress.
		if (imgBtn.IsInactive)
			mouseDown = false;
		
		// For example, a press at Time.time 5.0 triggers autoplay on the first FixedUpdate after
		// 6.0.
		if (mouseDown && Time.time - startTime > 1.0f) {
			canClick = false;
			EnableAutoPlay();
			mouseDown = false;

			Spin();
		}
	}

	/// <summary>
	/// Base lock check: locked while reels are pending or a gamble is open.
	/// </summary>
	virtual protected bool UpdateState() {
		if (PMSharedData.reelsPending.Value)
			return true;

		if (PMComponent.InstanceExists<PMGamble>())
			return true;

		return false;
	}

	/// <summary>
	/// Duplicates are ignored. During a pass, listChanged makes that pass run again once every
	/// check has returned false.
	/// </summary>
	public void RegisterStateUpdater(System.Func<bool> updater, bool autoDelete = false) {
		if (!stateUpdaters.Contains(updater)) {
			listChanged = true;
			stateUpdaters.Add(updater);
			selfDestruct.Add(updater, autoDelete);

			if (!updatingState) {
				ProcessStateUpdaters(false);
			}
		}
	}

	public void UnregisterStateUpdater(System.Func<bool> updater) {
		if (stateUpdaters.Remove(updater)) {
			selfDestruct.Remove(updater);
			listChanged = true;

			if (!updatingState) {
				ProcessStateUpdaters(false);
			}
		}
	}

	protected virtual void OnStateChange() {}

	protected void ProcessStateUpdaters(bool verbose = false) {
		updatingState = true;
		listChanged = false;

		// Evaluate the check functions on a copy of stateUpdaters (collection might be modified during iteration)
		System.Collections.Generic.List<System.Func<bool>> fns = new System.Collections.Generic.List<System.Func<bool>>();
		fns.AddRange(stateUpdaters);
		// The copy also lets auto-delete checks unregister themselves inside this loop.
		// updatingState keeps those calls from starting a nested pass.
		for (int i = 0; i < fns.Count; i++) {
			if (fns[i]()) {
				// Exit as soon as one updater says state is locked.
				if (verbose) {
					Debug.Log("TRUE -> " + fns[i].Method.Name);
				}
				imgBtn.IsInactive = true;

				if (autoplayButton)
					autoplayButton.IsInactive = true;
					
				if (stopButton)
					stopButton.IsInactive = true;

				updatingState = false;
				OnStateChange();
				return;
			} else {
				if (verbose) {
					Debug.Log("FALSE -> " + fns[i].Method.Name);
				}

				if (selfDestruct.ContainsKey(fns[i]) && selfDestruct[fns[i]])
					UnregisterStateUpdater(fns[i]);
			}
		}

		imgBtn.IsInactive = false;

		if (autoplayButton)
			autoplayButton.IsInactive = false;

		if (stopButton)
			stopButton.IsInactive = false;
		
		updatingState = false;
		OnStateChange();

		if (listChanged) {
			ProcessStateUpdaters(verbose);
		}
	}

	// Called by the Manager when reels are ready to spin again after being paused
	public void Activate() {
		// Text is refreshed only when autoplay is not driving the button.
		if (!PMSharedData.autoPlay || !handleAutoplay) {
			UpdateText();
		}
		ProcessStateUpdaters();
	}

	protected override void Awake() {
		base.Awake();

		imgBtn = GetComponent<UIImageButton>();

		// Every change of reelsPending re-evaluates the lock.
		PMSharedData.reelsPending.RegisterListener(this, (val) => ProcessStateUpdaters());
		// ContinueGame is static, so the last instance to wake owns it.
		PMFeatureDialog.ContinueGame = Spin;
	}

	protected virtual void Start() {
		// The original sprites are cached here so that DisableAutoPlay can restore them.
		normalSprite = imgBtn.normalSprite;
		pressedSprite = imgBtn.pressedSprite;
		hoverSprite = imgBtn.hoverSprite;

		RegisterStateUpdater(UpdateState, false);
	}

	public virtual void Spin() {}
	public virtual bool AllowSpin () {
		return true;
	}
}
