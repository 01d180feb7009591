/// <summary>
/// Whether the component survives a duel; nothing reads it.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
public class PMSurviveDuelAttribute : System.Attribute
{
	public bool survive;

	public PMSurviveDuelAttribute(bool survive)
	{
		this.survive = survive;
	}
}
