/// <summary>
/// NewInstance parents a new object under the live instance of this type, when one exists.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
public class PMParentAttribute : System.Attribute
{
	public System.Type parentType;

	public PMParentAttribute(System.Type parentType)
	{
		this.parentType = parentType;
	}
}
