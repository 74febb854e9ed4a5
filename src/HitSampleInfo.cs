/*
 * Parses a compact hit sound text into sample set, addition set, sound type and custom index,
 * reading each part from the front of what is left. After parsing it rebuilds the text with
 * ToString. It throws unless the result equals the event key followed by the input, so only text
 * that round-trips is accepted.
 */
using System;
using fenvivik.GameplayElements.HitObjects;

internal sealed class HitSampleInfo : ActionRecord
{
    internal HitObjectSoundType SoundType;
    internal CustomSet SampleSet;
    internal bool HasPrimarySet;
    internal bool HasAdditionSet;
    internal bool HasCustomIndex;
    internal HitObjectItem PrimarySet = HitObjectItem.All;
    internal HitObjectItem AdditionSet = HitObjectItem.All;

    internal HitSampleInfo(string text)
    {
        string remaining = text;
        HitObjectItem set;
        if (EnumParser.TryParse<HitObjectItem>(remaining, out set) && set != 0)
        {
            PrimarySet = set;
            HasPrimarySet = true;
            // The matched set's name length is cut from the front, so the next parse sees only the
            // rest.
            remaining = remaining.Substring(PrimarySet.ToString().Length, remaining.Length - PrimarySet.ToString().Length);
            if (EnumParser.TryParse<HitObjectItem>(remaining, out set) && set != 0)
            {
                AdditionSet = set;
                HasAdditionSet = true;
                remaining = remaining.Substring(AdditionSet.ToString().Length, remaining.Length - AdditionSet.ToString().Length);
            }
        }

        HitObjectSoundType soundType;
        // Zero and Normal leave SoundType unset and the text uncut.
        if (EnumParser.TryParse<HitObjectSoundType>(remaining, out soundType) && soundType != 0 && soundType != HitObjectSoundType.Normal)
        {
            SoundType = soundType;
            remaining = remaining.Substring(SoundType.ToString().Length, remaining.Length - SoundType.ToString().Length);
        }

        int index;
        // Whatever remains must parse as a whole integer to count as the custom index.
        if (int.TryParse(remaining, out index))
        {
            SampleSet = (CustomSet)index;
            HasCustomIndex = true;
        }

        // With a sound type and only one set, that set is taken as the addition set. ToString
        // writes it in the same position, so the round trip still holds.
        if (SoundType != 0 && HasPrimarySet && !HasAdditionSet)
        {
            AdditionSet = PrimarySet;
            PrimarySet = HitObjectItem.All;
            HasPrimarySet = false;
            HasAdditionSet = true;
        }

        if (!ToString().Equals(GetSnapshot().ToString() + text))
            throw new Exception(StringTable.Lookup(1402515502) + ToString());
    }

    /// <summary>
    /// Parts are written in parse order: key, primary, addition, sound type, index.
    /// </summary>
    public override string ToString()
    {
        string result = GetSnapshot().ToString();
        if (HasPrimarySet)
            result += PrimarySet.ToString();
        if (HasAdditionSet)
            result += AdditionSet.ToString();
        if (SoundType != 0)
            result += SoundType.ToString();
        if (HasCustomIndex)
            result += ((int)SampleSet).ToString();
        return result;
    }

    internal override EventKey GetSnapshot() => EventKey.HitSound;

    internal override void Apply(TimelineItem item, RangeEffect effect, Sprite sprite) => AddEffect(item, effect, GetSnapshot());
}
