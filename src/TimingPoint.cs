/*
 * Represents one timing point of a beatmap: its time, beat length, meter, sample sets, volume,
 * timing-change flag and effect bits, of which kiai is read and set here. Points order by time
 * with timing changes first at equal times, compare equal field by field, clone into a new point
 * and format for display through string-table templates. Only beat length, time and the
 * timing-change flag are serialised, in that order.
 */
using System;
using System.IO;
using fenvivik_common.Bancho;
using fenvivik_common.Helpers;

internal sealed partial class TimingPoint : IComparable<TimingPoint>, ICloneable, bSerializable
{
    /// <summary>
    /// Positive: milliseconds per beat, so 500 is 120 BPM. Negative: an inherited point, where
    /// GetTransformerSpeed clamps -beatLength to 10..1000 and divides by 100, so -50 gives 0.5 and
    /// a slider velocity of 2.
    /// </summary>
    internal double beatLength;
    internal CustomSet CustomSampleSet;
    internal double time;
    internal HitObjectItem SampleSet;
    internal TimeSignature Meter;
    internal int Volume;
    private bool timingChange = true;
    internal ModFlags Effects;

    /// <summary>
    /// Defaults: quadruple meter; TimingHelper's sample set if one is set, else the current
    /// beatmap's, else 0, which the full constructor turns into Soft; volume from the beatmap, or
    /// 100 without one.
    /// </summary>
    internal TimingPoint(double time, double beatLength)
        : this(time, beatLength, TimeSignature.SimpleQuadruple, TimingHelper.CurrentSampleSet != 0 ? TimingHelper.CurrentSampleSet : BeatmapManager.GetCurrent() != null ? BeatmapManager.GetCurrent().sampleSet : 0, TimingHelper.CurrentCustomSet(), BeatmapManager.GetCurrent() != null ? BeatmapManager.GetCurrent().defaultVolume : 100, true, ModFlags.None)
    {
    }

    /// <summary>
    /// Leaves the fields at their defaults, with timingChange starting true; ReadFromStream fills
    /// the three serialised ones.
    /// </summary>
    public TimingPoint()
    {
    }

    internal TimingPoint(double time, double beatLength, TimeSignature meter, HitObjectItem sampleSet, CustomSet customSampleSet, int volume, bool isTimingChange, ModFlags effects)
    {
        this.time = time;
        this.beatLength = beatLength;
        Meter = meter;
        SampleSet = sampleSet == 0 ? HitObjectItem.Soft : sampleSet;
        CustomSampleSet = customSampleSet;
        Volume = volume;
        SetTimingChange(isTimingChange);
        Effects = effects;
    }

    public override bool Equals(object obj)
    {
        TimingPoint other = (TimingPoint)obj;

        // double.Epsilon is the smallest positive double, so times and beat lengths must match
        // exactly; Effects count only through the kiai bit.
        if (Math.Abs(other.time - time) > double.Epsilon)
            return false;
        if (other.IsTimingChange() != IsTimingChange())
            return false;
        if (Math.Abs(other.beatLength - beatLength) > double.Epsilon)
            return false;
        if (other.IsKiai() != IsKiai())
            return false;
        if (other.SampleSet != SampleSet)
            return false;
        if (other.Meter != Meter)
            return false;
        if (other.Volume != Volume)
            return false;
        if (other.CustomSampleSet != CustomSampleSet)
            return false;

        return true;
    }

    public object Clone()
    {
        return new TimingPoint(time, beatLength, Meter, SampleSet, CustomSampleSet, Volume, IsTimingChange(), Effects);
    }

    public int CompareTo(TimingPoint other)
    {
        // At equal times, a timing change sorts before an inherited point.
        if (time == other.time)
            return other.IsTimingChange().CompareTo(IsTimingChange());
        return time.CompareTo(other.time);
    }

    public override string ToString()
    {
        // Time 83456 gives 1, 23 and 45 as minutes, seconds and hundredths; a beat length of 500
        // shows 120 per minute, and -50 shows a multiplier of 2.
        return string.Format(StringTable.Lookup(1402490425),
            (int)time / 60000,
            (int)time % 60000 / 1000,
            (int)time % 1000 / 10,
            (int)Meter,
            beatLength < 0d
                ? Math.Round(-100d / beatLength, 2).ToString() + StringTable.Lookup(1402490869)
                : (60000d / beatLength).ToString(StringTable.Lookup(1402490823)) + StringTable.Lookup(1402490879),
            !IsTimingChange() ? StringTable.Lookup(1402490858) : string.Empty,
            SampleSet == HitObjectItem.Soft ? StringTable.Lookup(1402490849) : StringTable.Lookup(1402490823),
            CustomSampleSet == CustomSet.Custom1 ? StringTable.Lookup(1402490767) : CustomSampleSet == CustomSet.Custom2 ? StringTable.Lookup(1402490777) : string.Empty,
            IsKiai() ? StringTable.Lookup(1402490757) : string.Empty);
    }

    public void ReadFromStream(SerializationReader reader)
    {
        // The read order must match WriteToStream.
        beatLength = ((BinaryReader)reader).ReadDouble();
        time = ((BinaryReader)reader).ReadDouble();
        SetTimingChange(((BinaryReader)reader).ReadBoolean());
    }

    public void WriteToStream(SerializationWriter writer)
    {
        ((BinaryWriter)writer).Write(beatLength);
        ((BinaryWriter)writer).Write(time);
        ((BinaryWriter)writer).Write(IsTimingChange());
    }

    internal bool IsTimingChange() => timingChange;

    internal void SetTimingChange(bool value) => timingChange = value;

    internal bool IsKiai() => (Effects & ModFlags.Kiai) > 0;

    internal void SetKiai(bool value) => Effects = value ? Effects | ModFlags.Kiai : Effects & ~ModFlags.Kiai;

    /// <summary>Slider velocity multiplier, 1 for timing changes.</summary>
    internal float GetSliderVelocity() => 1f / GetTransformerSpeed();

    /// <summary>
    /// Inherited points store -100 / multiplier; this is the factor applied to the beat length.
    /// </summary>
    internal float GetTransformerSpeed() => beatLength < 0 ? (float)Math.Max(10, Math.Min(1000, -beatLength)) / 100f : 1f;
}
