/// <summary>
/// Marks a component as 3D: NewInstance parents it under the "RuntimeUI3D" object.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
public class PM3DAttribute : System.Attribute
{
	public bool is3D;

	public PM3DAttribute(bool is3D)
	{
		this.is3D = is3D;
	}
}
