/*
 * Base for entries on a storyboard timeline: each ties a file and a sprite to a start Time, and
 * entries sort by that time and then by media type. Subclasses implement SetStartTime and
 * SetEndTime and may use the two helpers, which edit the sprite's transformations in place.
 */
using System;
using System.Collections.Generic;

internal abstract class TimelineItem : IComparable<TimelineItem>
{
    internal int Index;
    internal string FileName;
    internal int Layer;
    internal LayerType Group;
    internal bool IsEnabled;
    internal Sprite Sprite;
    internal int Time;
    public bool IsReady;
    internal StoryboardLayerType MediaType;
    internal bool IsLocked;

    internal Dictionary<EventKey, List<RangeEffect>> EventsByKey = new Dictionary<EventKey, List<RangeEffect>>();

    public int CompareTo(TimelineItem other)
    {
        int r = Time.CompareTo(other.Time);
        if (r != 0) return r;
        return MediaType.CompareTo(other.MediaType);
    }

    internal abstract void SetStartTime(int time);
    internal abstract void SetEndTime(int time);

    /// <summary>
    /// Moves the sprite's whole animation so it starts at time.
    /// </summary>
    protected void MoveSpriteStart(int time)
    {
        // Shifts every transformation by the same delta, so Time 1000 moved to 1500 adds 500 to
        // each start and end.
        int delta = time - Time;
        foreach (Transformation t in Sprite.Transformations)
        {
            t.StartTime += delta;
            t.EndTime += delta;
        }
        // Updated last, since delta needs the old value.
        Time = time;
    }

    /// <summary>
    /// The sprite's transformations that end last are made to end at time.
    /// </summary>
    protected void MoveSpriteEnd(int time)
    {
        // With no transformations, nothing changes.
        int end = int.MinValue;
        foreach (Transformation t in Sprite.Transformations)
            end = System.Math.Max(end, t.EndTime);
        // Every transformation tied for the latest end moves, and none is set to end before it
        // starts.
        foreach (Transformation t in Sprite.Transformations)
            if (t.EndTime == end)
                t.EndTime = System.Math.Max(t.StartTime, time);
    }
}
