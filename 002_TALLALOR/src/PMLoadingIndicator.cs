using UnityEngine;

/// <summary>
/// Game loading indicator displayed in the center of the screen
/// </summary>
[PMModalComponent(true), PM2D(false), PMPrefab("prefabs/LoadingIndicator/LoadingIndicator")]
public class PMLoadingIndicator : PMComponent
{
	public UILabel version;
	
	private void Start()
	{
		// Each Busy here is paired with the Done in OnDestroy, so the cursor stays busy for
		// exactly the indicator's lifetime.
		PMComponent.GetInstance<PMBusyCursor>(true,true).Busy();
		if (version != null && Analytics.Instance != null) {
			version.text = Analytics.Instance.appVersion;
		}
	}

	public override void OnDestroy()
	{
		base.OnDestroy();

		// The cursor that Start made busy, if it is still there; none is made during teardown.
		var cursor = PMComponent.GetInstance<PMBusyCursor>(false);
		if (cursor != null)
			cursor.Done();
	}
}
