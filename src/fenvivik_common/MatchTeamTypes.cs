namespace fenvivik_common
{
    /// <summary>
    /// Team modes; the setup dropdown lists them by position, so they stay numbered from 0.
    /// </summary>
    public enum MatchTeamTypes
    {
        HeadToHead = 0,
        TagCoop = 1,
        TeamVs = 2,
        TagTeamVs = 3
    }
}
