internal abstract class ActionRecord
{
    private EventKey _eventKey;
    internal abstract EventKey GetSnapshot();
    internal abstract void Apply(TimelineItem item, RangeEffect effect, Sprite sprite);
    protected ActionRecord() {}

    /// <summary>
    /// The text form is that of the snapshot, so subclasses must return a non-null key.
    /// </summary>
    public override string ToString() { return GetSnapshot().ToString(); }

    /// <summary>
    /// The effect is kept on the item under this record's event.
    /// </summary>
    protected static void AddEffect(TimelineItem item, RangeEffect effect, EventKey key)
    {
        if (!item.EventsByKey.ContainsKey(key))
            item.EventsByKey[key] = new System.Collections.Generic.List<RangeEffect>();
        item.EventsByKey[key].Add(effect);
    }
}
