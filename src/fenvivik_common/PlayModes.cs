/*
 * Play modes of the game, numbered 0 to 3.
 */
namespace fenvivik_common
{
    public enum PlayModes
    {
        Fenvivik = 0,
        Taiko = 1,
        CatchTheBeat = 2,
        FenvivikMania = 3
    }
}
