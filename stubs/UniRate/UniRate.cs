// Stand-in for the UniRate rate-prompt plug-in: holds the handlers the code attaches and never prompts, so they never run.
public class UniRate
{
	public delegate void OnUserAttemptToRateDelegate();

	public delegate void OnUserDeclinedToRateDelegate();

	public delegate void OnUserWantReminderToRateDelegate();

	public delegate void OnDetectAppUpdatedDelegate();

	static readonly UniRate instance = new UniRate();

	public static UniRate Instance
	{
		get { return instance; }
	}

#pragma warning disable 67
	public event OnUserAttemptToRateDelegate OnUserAttemptToRate;
	public event OnUserDeclinedToRateDelegate OnUserDeclinedToRate;
	public event OnUserWantReminderToRateDelegate OnUserWantReminderToRate;
	public event OnDetectAppUpdatedDelegate OnDetectAppUpdated;
#pragma warning restore 67
}
