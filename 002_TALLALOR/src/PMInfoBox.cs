/// <summary>
/// An information box; a spin press dismisses it.
/// </summary>
public class PMInfoBox : PMComponent
{
	public void Dismiss()
	{
		Release();
	}

	void OnClick()
	{
		Dismiss();
	}
}
