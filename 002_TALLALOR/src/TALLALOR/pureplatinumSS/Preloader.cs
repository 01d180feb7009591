/*
 * PMLevelLoader subclass for this game, adding no members of its own.
 */
namespace TALLALOR.pureplatinumSS
{
    public class Preloader : PMLevelLoader
    {
    }
}
