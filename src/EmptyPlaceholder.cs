/*
 * An action record that rejects any non-empty text with an exception and always applies its effect
 * under the HitObjectHit snapshot key.
 */
using System;

internal sealed class EmptyPlaceholder : ActionRecord
{
    public EmptyPlaceholder(string text)
    {
        if (text.Length > 0)
            throw new ArgumentException(StringTable.Lookup(1402515474) + text);
    }

    internal override EventKey GetSnapshot() => EventKey.HitObjectHit;

    internal override void Apply(TimelineItem item, RangeEffect effect, Sprite sprite) => AddEffect(item, effect, GetSnapshot());
}
