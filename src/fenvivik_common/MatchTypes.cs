/*
 * Match kinds; Standard, numbered 0, is the only one.
 */
namespace fenvivik_common
{
    public enum MatchTypes
    {
        Standard = 0
    }
}
