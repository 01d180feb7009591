/*
 * PMBaseScreens subclass for this game, adding no members of its own.
 */
namespace TALLALOR.wildfirerichesSS
{
    public class Screens : PMBaseScreens
    {
    }
}
