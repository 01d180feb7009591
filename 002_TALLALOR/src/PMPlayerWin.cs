//----------------------------------------------
// Win Label
//----------------------------------------------

using UnityEngine;

public class PMPlayerWin : PMComponent
{
	PMCounter winCounter = null;
	public UILabel winLabel = null;
	
	Transform bigWinFX = null;
	
	public float terminateInSeconds;
		
	/// <summary>
	/// This is registered on playerWin, and the argument is replaced by reading playerWin itself.
	/// </summary>
	void UpdateValue(float value)
	{
		if (InstanceExists<PMGamble>()) // better SS fix for skipping this on gamble
			return;
		
		value = PMSharedData.playerWin;
		
		if (winCounter)
		{
			// A zero win resets the counter at once. Any other value becomes its target, finished
			// within terminateInSeconds when that is above 0.
			if (value == 0)
			{
				winCounter.CurrentValue = 0;
			}
			else
			{
				winCounter.TargetValue = value;
				
				if (terminateInSeconds > 0)
					winCounter.TerminateInSeconds(terminateInSeconds);
			}
		}
		else
		{
			// Without a PMCounter, the label shows a whole number with at least one digit, so 0
			// prints as 0.
			winLabel.text = value.ToString("###########0");
		}
	}
	
	void OnClick()
	{
		CompleteCount();
	}
	
	// Use this for initialization
	void Start ()
	{
		UpdateValue(0);
		
		// BigWinFX is optional; ShowBigWinFX and HideBigWinFX do nothing without it.
		bigWinFX = transform.FindChild("BigWinFX");
	}
	
	protected override void Awake()
	{
		base.Awake();
		
		if (!winLabel)
			winLabel = transform.FindChild("Value").GetComponent<UILabel>();
		
		if (winLabel)
		{
			winCounter = winLabel.GetComponent<PMCounter>();
		}
		
		PMSharedData.playerWin.RegisterListener(this, UpdateValue);
	}
	
	public void CompleteCount()
	{
		if (winCounter)
		{
			winCounter.Terminate();
		}
	}
	
	/// <summary>
	/// Both properties need a PMCounter on the label.
	/// </summary>
	public float CurrentValue
	{
		get { return winCounter.CurrentValue; }
	}
	
	public float TargetValue
	{
		get { return winCounter.TargetValue; }
	}
	
	public void ShowBigWinFX()
	{
		if (bigWinFX)
		{
			bigWinFX.gameObject.SetActive(true);
		}
	}
	
	public void HideBigWinFX()
	{
		if (bigWinFX)
		{
			bigWinFX.gameObject.SetActive(false);
		}
	}
}
