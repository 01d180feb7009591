/*
 * Counts a UILabel's number toward a target one FixedUpdate step at a time. The step grows with an
 * acceleration factor up to a cap, and the label shows millions in a shorter format.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class PMCounter : MonoBehaviour 
{
	public bool usePrefix;
	
	[SerializeField] [HideInInspector] private float currentValue;
	[SerializeField] [HideInInspector] private float targetValue;
	[SerializeField] [HideInInspector] private float increment;
	[SerializeField] [HideInInspector] private float acceleration;
	
	public bool useBigFormat;
	public string formatString = "###########0", formatStringBig = "###########0.000m";
	public float initialAcceleration = 1f, maxAcceleration = 3f, accelerationIncrement = 0.01f;
	public string prefix = "$";
	
	void UpdateLabel ()
	{
		if (useBigFormat)
		{
			// From one million up, the value is divided by 1,000,000 before formatting, so
			// 2,500,000 shows as 2.500m with the default big format.
			if (currentValue < 1000000f)
			{
				GetComponent<UILabel>().text = usePrefix ? prefix + currentValue.ToString(formatString) : currentValue.ToString(formatString);
			}
			else
			{
				GetComponent<UILabel>().text = usePrefix ? prefix + (currentValue / 1000000f).ToString(formatStringBig) : (currentValue / 1000000f).ToString(formatStringBig);
			}
		}
		else
		{
			GetComponent<UILabel>().text = usePrefix ? prefix + currentValue.ToString(formatString) : currentValue.ToString(formatString);
		}
	}

	public float CurrentValue
	{
		get
		{
			return currentValue;
		}
		
		set
		{
			// Sets both values, so the counter jumps to this value and stops counting.
			currentValue = targetValue = value;
			UpdateLabel();
		}
	}
	
	public float TargetValue
	{
		get
		{
			return targetValue;
		}
		
		set
		{
			targetValue = value;
			
			acceleration = initialAcceleration;
			// The step is a 3000th of the distance, at least 0.1, times the acceleration. For
			// example, counting from 0 to 6000 starts with a step of 2.
			increment = Mathf.Max(0.1f, Mathf.Abs(targetValue - currentValue) / 3000f) * acceleration;
		}
	}
	
	void FixedUpdate()
	{
		if (currentValue != targetValue)
		{
			if (acceleration < maxAcceleration)
			{
				var oldAccel = acceleration;
				acceleration = Mathf.Min(maxAcceleration, acceleration + accelerationIncrement);
				// The step is scaled in proportion to the acceleration. With the defaults it grows
				// 1% per step until the acceleration reaches 3, so a step of 2 ends at 6.
				increment = increment * acceleration / oldAccel;
			}
			
			if (currentValue < targetValue)
			{
				currentValue = Mathf.Min(targetValue, currentValue + increment);
			}
			else
			{
				currentValue = Mathf.Max(targetValue, currentValue - increment);
			}
			
			UpdateLabel();
		}
	}
	
	public void Terminate ()
	{
		CurrentValue = targetValue;
	}

	public void TerminateInSeconds(float seconds)
	{
		var frames = seconds * 50f; // Number of frames rendered in @seconds
		// Two seconds over a distance of 1000 gives 100 steps of 10 each. Setting both
		// acceleration fields to 1 stops further growth and also carries over to later TargetValue
		// sets.
		increment = Mathf.Max(0.1f, Mathf.Abs(targetValue - currentValue) / frames);
        initialAcceleration = 1f;
        maxAcceleration = 1f;
	}
}
