//----------------------------------------------
// Progress Bar
//----------------------------------------------

using UnityEngine;
using System.Collections;

public class PMPlayerProgress : PMComponent
{
	static int updateMessage = 0;
	
	public bool useAllCaps;
	UISlider progressBar;
	UIClipSlider clipProgressBar;
	UILabel progressText;
	UILabel progressTextMirror;
	float targetValue;
	
	public PMPlayerProgress() : base () { }
	
	/// <summary>
	/// Shows a random comment from keys levelcomment-1 to levelcomment-38, since Random.Range
	/// excludes 39. The value argument is never read; it only fits the listener signature of
	/// currentLevel and nextLevel.
	/// </summary>
	public void UpdateLevelText(string value)
	{
		// Nothing shows until updateMessage is set by Start or by SetProgressText; because the
		// field is static, it is shared by every instance.
		if (updateMessage == 0)
			return;
		
		while (true)
		{
			var commentKey = "levelcomment-" + Random.Range(1,39);
			var comment = PMStrings.stringFromKey(commentKey, "en");

			// With no next level, a comment mentioning %nextlevel is dropped and another is drawn;
			// a key with no string clears the text instead.
			if (comment != null && (string)PMSharedData.nextLevel == string.Empty && comment.Contains("%nextlevel"))
			{
				continue;
			}
			else if (comment == null)
			{
				SetProgressText(string.Empty);
				return;
			}
			
			if ((string)PMSharedData.nextLevel != string.Empty)
			{
				// nextLevel needs at least two space-separated words: Gold 3 looks up key gold and
				// replaces %nextlevel% with that string, a space and 3.
				string[] split = PMSharedData.nextLevel.Value.Split(new char[]{' '});
				
				split[0] = split[0].ToLower();
				
				string rep = PMStrings.stringFromKey(split[0]);
				
				comment = comment.Replace("%nextlevel%", rep + " " + split[1]);
			}			
			
			SetProgressText(comment);
			break;
		}
	}
	
	IEnumerator UpdateText(float delay)
	{
		yield return new WaitForSeconds(delay);
		
		UpdateLevelText(string.Empty);
	}
	
	public void UpdateLevelTextLater(float delay)
	{
		// With a BaseSpinReelset present, only its commentSpins is reset to 0, and delay goes
		// unused.
		if (InstanceExists<BaseSpinReelset>())
		{
			GetInstance<BaseSpinReelset>(true, true).commentSpins = 0;
		}
		else
		{
			StartCoroutine(UpdateText(delay));
		}
	}
	
	public void SetProgressText(string value)
	{
		if (useAllCaps)
			value = value.ToUpper();
		
		updateMessage = 1;
		progressText.text = value;
		
		if (progressTextMirror)
			progressTextMirror.text = value;
		
		if (clipProgressBar)
			clipProgressBar.UpdatePanel();
	}
	
    public string GetProgressText()
    {
        return progressText.text;
    }
    
	void UpdateProgressValue(long value)
	{
		// A negative next level id fills whichever bar exists at once and pins the target at 1.
		// The value argument is never read.
		if (PMSharedData.nextLevelID < 0)
		{
         	if (progressBar)
         		progressBar.sliderValue = 1;
			else if (clipProgressBar)
				clipProgressBar.sliderValue = 1;
			
			targetValue = 1;
			return;
		}
		
        // With pointsNeeded at 0 the target is left unchanged, which avoids a division by zero.
        // Example: 250 of 1000 gives 0.25.
        if ((long)PMSharedData.pointsNeeded != 0)
			targetValue = (long)PMSharedData.currentPoints / (float)(long)PMSharedData.pointsNeeded;
	}
	
	void UpdateUI()
	{
		UpdateProgressValue(0);
		UpdateLevelText(string.Empty);
	}
	
	// Use this for initialization
	void Start ()
	{		
		// On the first run the key is only created, so comments stay off until SetProgressText
		// runs or until the next launch.
		if (PMPlayerPrefs.HasKey("UpdateMessages"))
		{
			updateMessage = 1;
		}
		else
		{
			PMPlayerPrefs.SetInt("UpdateMessages", 1);
			PMPlayerPrefs.Save();
		}

		UpdateUI();
	}
	
	void FixedUpdate()
	{
		// SMOOTH BAR	
		if (progressBar && progressBar.sliderValue != targetValue)
		{
			float sliderDelta = (targetValue - progressBar.sliderValue);
			
			// The bar only moves forward: a lower target wraps through full, so going from 0.9
			// toward 0.2 gives -0.7 + 1 = 0.3 to travel.
			if (sliderDelta < 0)
				sliderDelta++;
			
			// Each step is a tenth of the gap, held between 0.001 and 0.1, so a gap of 0.3 gives a
			// step of 0.03. A gap of 0.001 or less is added whole.
			if (sliderDelta > 0.001f)
				sliderDelta = Mathf.Min(0.1f, Mathf.Max(0.001f, sliderDelta * 0.1f));
			
			float value = progressBar.sliderValue + sliderDelta;
			
			// During a wrap, passing 1 restarts from the bottom: 1.02 becomes 0.02.
			if (value > 1)
				value--;
			
			progressBar.sliderValue = value;
		}
		else if (clipProgressBar && clipProgressBar.sliderValue != targetValue)
		{
			float sliderDelta = (targetValue - clipProgressBar.sliderValue);
			
			if (sliderDelta < 0)
				sliderDelta++;
			
			if (sliderDelta > 0.001f)
				sliderDelta = Mathf.Min(0.1f, Mathf.Max(0.001f, sliderDelta * 0.1f));
			
			float value = clipProgressBar.sliderValue + sliderDelta;
			
			if (value > 1)
				value--;
			
			clipProgressBar.sliderValue = value;
		}
		
		// ensure that scale is the same on the X and Z axis
		if (clipProgressBar)
		{
			Vector3 scale = clipProgressBar.transform.lossyScale;
			
			if (scale.x != scale.z)
			{
				Vector3 localScale = clipProgressBar.transform.localScale;
				// Example: a lossy scale of (2, 1, 1) doubles local z, bringing world z to 2.
				localScale.z *= scale.x / scale.z;
				clipProgressBar.transform.localScale = localScale;
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();

		Transform progressTrans = transform.FindChild("Progress Bar");
		progressBar = progressTrans.GetComponent<UISlider>();
				
		// Without a UISlider, the bar's grandchildren named Progress Text supply the label and
		// then the mirror; any further matches are ignored.
		if (progressBar == null)
		{
			clipProgressBar = progressTrans.GetComponent<UIClipSlider>();
			
			foreach (Transform clipTextTrans in progressTrans.transform)
			{
				foreach (Transform clipText in clipTextTrans)
				{
					if (clipText.gameObject.name == "Progress Text")
					{
						if (!progressText)
							progressText = clipText.GetComponent<UILabel>();
						else if (!progressTextMirror)
							progressTextMirror = clipText.GetComponent<UILabel>();
					}
				}
			}
		}
		else
		{
			progressText = transform.FindChild("Progress Text").GetComponent<UILabel>();
		}

		// Listeners fire only on later changes, so Start calls UpdateUI to show the values already
		// set.
		PMSharedData.currentPoints.RegisterListener(this, UpdateProgressValue);
		PMSharedData.pointsNeeded.RegisterListener(this, UpdateProgressValue);
		PMSharedData.currentLevel.RegisterListener(this, UpdateLevelText);
		PMSharedData.nextLevel.RegisterListener(this, UpdateLevelText);
	}
}
