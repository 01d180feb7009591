/// <summary>
/// The "connecting" spinner shown while a request is being retried.
/// </summary>
[PMPrefab("prefabs/NetworkIndicator/NetworkIndicator")]
public class PMNetworkIndicator : PMComponent
{
}
