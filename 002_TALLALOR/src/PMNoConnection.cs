/// <summary>
/// "No connection": requests wait while it is up; closing it retries them.
/// </summary>
[PMModalComponent(true)]
[PMPrefab("prefabs/NoConnection/NoConnection")]
public class PMNoConnection : PMComponent
{
	void OnClick()
	{
		Release();
	}
}
