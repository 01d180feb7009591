/// <summary>
/// The licence agreement screen; the prefs key under this version records its acceptance.
/// </summary>
public class PMEULAScreen : PMComponent
{
	public static string version = "EULA-1";
}
