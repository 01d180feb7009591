/// <summary>
/// The busy cursor: each Busy is paired with a Done, and the cursor goes away when the last is done.
/// </summary>
[PMModalComponent(true)]
[PMPrefab("prefabs/BusyCursor/BusyCursor")]
public class PMBusyCursor : PMComponent
{
	int busyCount;

	public void Busy()
	{
		busyCount++;
	}

	public void Done()
	{
		busyCount--;

		if (busyCount <= 0)
			Release();
	}
}
