/// <summary>
/// "Your bonus is ready": tapping it claims the player bonus.
/// </summary>
[PMPrefab("prefabs/BonusNotification/BonusNotification")]
public class PMBonusNotification : PMComponent
{
	void OnClick()
	{
		PMNetwork.Instance.StartCoroutine(PMNetwork.Instance.ClaimPlayerBonus());
		Release();
	}
}
