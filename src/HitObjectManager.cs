using System;
using fenvivik_common;

internal abstract partial class HitObjectManager
{
    /// <summary>
    /// One [TimingPoints] line: time,beatLength[,meter,sampleSet,customSet,volume,timingChange,effects].
    /// Returns null for a line that does not parse.
    /// </summary>
    internal static TimingPoint ParseTimingPoint(string line, int offset, int defaultVolume, HitObjectItem defaultSampleSet)
    {
        string[] split = line.Split(',');
        if (split.Length < 2)
            return null;
        try
        {
            double time = double.Parse(split[0].Trim(), fenvivik.GameBase.nfi) + offset;
            double beatLength = double.Parse(split[1].Trim(), fenvivik.GameBase.nfi);
            TimeSignature meter = split.Length > 2 && split[2][0] != '0' ? (TimeSignature)int.Parse(split[2]) : TimeSignature.SimpleQuadruple;
            HitObjectItem sampleSet = split.Length > 3 ? (HitObjectItem)int.Parse(split[3]) : defaultSampleSet;
            CustomSet customSet = split.Length > 4 ? (CustomSet)int.Parse(split[4]) : CustomSet.Default;
            int volume = split.Length > 5 ? int.Parse(split[5]) : defaultVolume;
            bool timingChange = split.Length > 6 ? split[6][0] == '1' : true;
            ModFlags effects = split.Length > 7 ? (ModFlags)int.Parse(split[7]) : ModFlags.None;
            return new TimingPoint(time, beatLength, meter, sampleSet, customSet, volume, timingChange, effects);
        }
        catch (FormatException)
        {
            return null;
        }
    }

    /// <summary>
    /// A 0..10 difficulty value under the current mods: Easy halves it, HardRock multiplies it
    /// by the factor, capped at 10.
    /// </summary>
    internal static double ApplyModsToDifficulty(double value, double hardRockFactor)
    {
        return ApplyModsToDifficulty(value, hardRockFactor, (Mods)ModState.CurrentMods);
    }

    internal static double ApplyModsToDifficulty(double value, double hardRockFactor, Mods mods)
    {
        if (ModState.HasMod(mods, Mods.Easy))
            value = Math.Max(0, value / 2);
        if (ModState.HasMod(mods, Mods.HardRock))
            value = Math.Min(10, value * hardRockFactor);
        return value;
    }

    internal static int Round(double value) => (int)value;
}
