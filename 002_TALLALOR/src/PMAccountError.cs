/// <summary>
/// The account is disabled or its session is invalid; the client stops talking to the server.
/// </summary>
[PMModalComponent(true)]
[PMPrefab("prefabs/AccountError/AccountError")]
public class PMAccountError : PMComponent
{
	void OnClick()
	{
		Release();
	}
}
