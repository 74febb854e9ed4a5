/*
 * A timeline item for a sample played at a given time in a column, carrying its combo and timing
 * stats and ordered by time; it has a start but no end.
 */
using System;

internal sealed class PlaybackPoint : TimelineItem, IComparable<PlaybackPoint>
{
    internal int Combo;
    internal TimingInfo Stats;
    internal int Column;
    internal bool IsHit;

    internal PlaybackPoint(int time)
    {
        Time = time;
    }

    internal PlaybackPoint(int column, string fileName, int time, LayerType group, int combo)
    {
        Combo = combo;
        MediaType = StoryboardLayerType.Sample;
        FileName = fileName;
        Column = column;
        Time = time;
        Group = group;
        // Stats is built only by this constructor; the time-only constructor leaves it null.
        Stats = new TimingInfo(Time, Column, Combo, true);
    }

    public override string ToString()
    {
        // At Time 125678: minutes = 2, seconds = (125678 - 120000) / 1000 = 5, and milliseconds =
        // 678.
        int minutes = Time / 1000 / 60;
        int seconds = (Time - minutes * 1000 * 60) / 1000;
        int milliseconds = Time - minutes * 1000 * 60 - seconds * 1000;
        return string.Format(StringTable.Lookup(1402515614), minutes, seconds, milliseconds, FileName, Combo);
    }

    public int CompareTo(PlaybackPoint other)
    {
        return Time.CompareTo(other.Time);
    }

    internal override void SetStartTime(int time)
    {
        Time = time;
    }

    /// <summary>
    /// A playback point has no length, so only its start can move.
    /// </summary>
    internal override void SetEndTime(int time)
    {
    }
}
