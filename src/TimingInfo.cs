/// <summary>
/// A timing record set from a base time, an offset, a tolerance (100 unless given) and an enabled
/// flag; IsActive, IsLocked and Sample keep their defaults.
/// </summary>
internal sealed class TimingInfo
{
    internal bool IsActive;
    internal bool IsLocked;
    internal int Offset;
    internal int BaseTime;
    public ScaleTracker Sample;
    internal int Tolerance;
    public bool Enabled = true;

    internal TimingInfo(int baseTime, int offset, int tolerance = 100, bool enabled = true)
    {
        BaseTime = baseTime;
        Offset = offset;
        Tolerance = tolerance;
        Enabled = enabled;
    }
}
