namespace fenvivik_common
{
    /// <summary>
    /// Win conditions; the setup dropdown lists them by position, so they stay numbered from 0.
    /// </summary>
    public enum MatchScoringTypes
    {
        Score = 0,
        Accuracy = 1,
        Combo = 2
    }
}
