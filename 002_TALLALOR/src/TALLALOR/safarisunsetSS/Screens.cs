/*
 * PMBaseScreens subclass for this game, adding no members of its own.
 */
namespace TALLALOR.safarisunsetSS
{
    public class Screens : PMBaseScreens
    {
    }
}
