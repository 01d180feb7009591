namespace ReelsetTypes {
	/// <summary>
	/// A reel's motion: idle (the default of a new ReelData), spinning, then the bounce past its
	/// stop and back, where it rests until the next spin.
	/// </summary>
	public enum eSpinState {
		SpinState_Idle = 0,
		SpinState_Spin,
		SpinState_Bounce,
		SpinState_BounceBack
	}
}
