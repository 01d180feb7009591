/*
 * PMBaseScreens subclass for this game, adding no members of its own.
 */
namespace TALLALOR.RumbleRumbleSS
{
    public class Screens : PMBaseScreens
    {
    }
}
