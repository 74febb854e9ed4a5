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

    /// <summary>
    /// Orders by time, then by media type, so items at the same time sort in a stable type order.
    /// </summary>
    public int CompareTo(TimelineItem other)
    {
        int r = Time.CompareTo(other.Time);
        if (r != 0) return r;
        return MediaType.CompareTo(other.MediaType);
    }

    internal abstract void SetStartTime(int time);
    internal abstract void SetEndTime(int time);
}
