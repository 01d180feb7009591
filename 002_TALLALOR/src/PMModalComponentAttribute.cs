/// <summary>
/// While an instance of a modal component exists, ModalExists is true and pending actions wait.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
public class PMModalComponentAttribute : System.Attribute
{
	public bool modal;

	public PMModalComponentAttribute(bool modal)
	{
		this.modal = modal;
	}
}
