/*
 * Lists the score meter choices; None is 0, so it is the default value.
 */
namespace fenvivik.GameModes.Play.Components
{
    public enum ScoreMeterType
    {
        None,
        Colour,
        Error
    }
}
