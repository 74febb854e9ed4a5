/*
 * Team of a match slot: Neutral 0, Blue 1, Red 2.
 */
namespace fenvivik_common
{
    public enum SlotTeams
    {
        Neutral = 0,
        Blue = 1,
        Red = 2
    }
}
