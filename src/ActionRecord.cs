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
}
