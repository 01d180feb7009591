/// <summary>
/// The player's session expired (or its login failed): log in again with the saved key, or start
/// over as a new anonymous player.
/// </summary>
[PMModalComponent(true)]
[PMPrefab("prefabs/ExpiredSession/ExpiredSessionDialog")]
public class PMExpiredSessionDialog : PMComponent
{
	public UILabel messageLabel;
	public string expiredText = "Your session has expired.";
	public string loginFailedText = "We could not log you in.";

	public void SetValues(bool loginfail)
	{
		if (messageLabel)
			messageLabel.text = loginfail ? loginFailedText : expiredText;
	}

	void ForceLogin()
	{
		PMNetwork.Instance.StartCoroutine(PMNetwork.Instance.ForceKeyLogin());
		Release();
	}

	void AnonymousLogin()
	{
		PMNetwork.Instance.StartCoroutine(PMNetwork.Instance.AnonymousLogin());
		Release();
	}
}
