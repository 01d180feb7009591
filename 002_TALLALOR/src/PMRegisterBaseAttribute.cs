/// <summary>
/// Registers an instance under each base class name too, so lookups by a base type find it.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
public class PMRegisterBaseAttribute : System.Attribute
{
	public bool registerbase;

	public PMRegisterBaseAttribute(bool registerbase)
	{
		this.registerbase = registerbase;
	}
}
