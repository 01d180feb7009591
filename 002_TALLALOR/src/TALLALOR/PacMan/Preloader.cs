/*
 * PMLevelLoader subclass for this game, adding no members of its own.
 */
namespace TALLALOR.PacMan
{
    public class Preloader : PMLevelLoader
    {
    }
}
