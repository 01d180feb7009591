/// <summary>
/// The root of a game's help screens; a game's subclass is found under this name.
/// </summary>
[PMRegisterBase(true)]
public class PMHelpScreen : PMComponent
{
}
