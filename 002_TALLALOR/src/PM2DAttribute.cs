/// <summary>
/// Marks a component as 2D UI: NewInstance parents it under the "RuntimeUI" object.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
public class PM2DAttribute : System.Attribute
{
	public bool is2D;

	public PM2DAttribute(bool is2D)
	{
		this.is2D = is2D;
	}
}
