/// <summary>
/// Offers to connect the account to Facebook; shown once per run.
/// </summary>
[PMModalComponent(true)]
[PMPrefab("prefabs/FBConnect/FBConnect")]
public class PMFBConnect : PMComponent
{
	public static bool alreadyShowed = false;

	public bool newsletter;

	void Start()
	{
		alreadyShowed = true;
	}

	void Connect()
	{
		PMNetwork.Instance.FBLogin(newsletter);
		Release();
	}

	void Close()
	{
		Release();
	}
}
