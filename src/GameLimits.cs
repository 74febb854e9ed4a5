/// <summary>
/// Read-only integer limits set once as static fields; MinValue and MaxValue are both 100.
/// </summary>
internal static class GameLimits
{
    internal static readonly int MaxScore = 500000;
    internal static readonly int PlayfieldHeight = 320;
    internal static readonly int MinValue = 100;
    internal static readonly int MaxValue = 100;
    internal static readonly int BaseSize = 384;
}
