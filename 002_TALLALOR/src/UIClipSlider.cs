using UnityEngine;

/// <summary>
/// A progress bar drawn by clipping its panel: the clip window shows the slider's share of the
/// full width, from the left edge.
/// </summary>
public class UIClipSlider : MonoBehaviour
{
	public UIPanel panel;
	public float fullWidth = 100f;

	[SerializeField]
	float value;

	public float sliderValue
	{
		get { return value; }
		set
		{
			this.value = Mathf.Clamp01(value);
			UpdatePanel();
		}
	}

	public void UpdatePanel()
	{
		if (panel == null)
			panel = GetComponent<UIPanel>();
		if (panel == null)
			return;

		Vector4 clip = panel.clipRange;
		clip.z = fullWidth * value;
		clip.x = (clip.z - fullWidth) * 0.5f;
		panel.clipRange = clip;
	}
}
