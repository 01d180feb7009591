using UnityEngine;

/// <summary>
/// A help screen tab: the page it shows, and its highlight child.
/// </summary>
public class PMHelpScreenButton : PMComponent
{
	public GameObject screen;

	public void SetHighlight(bool on)
	{
		var highlight = transform.FindChild("Highlight");
		if (highlight)
			highlight.gameObject.SetActive(on);
	}
}
