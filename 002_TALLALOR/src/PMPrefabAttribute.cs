/// <summary>
/// The Resources path of the prefab that GetInstance creates when no instance exists.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
public class PMPrefabAttribute : System.Attribute
{
	public string PrefabName;

	public PMPrefabAttribute(string path)
	{
		PrefabName = path;
	}
}
