/*
 * Accepts only an empty name and throws for any other, appending the name to a looked-up message;
 * applying it adds the effect under the fixed Failing key.
 */
using System;

internal sealed class EmptyNameRequirement : ActionRecord
{
    public EmptyNameRequirement(string name)
    {
        if (name.Length > 0)
            throw new ArgumentException(StringTable.Lookup(1402515474) + name);
    }

    internal override EventKey GetSnapshot() => EventKey.Failing;

    internal override void Apply(TimelineItem item, RangeEffect effect, Sprite sprite) => AddEffect(item, effect, GetSnapshot());
}
