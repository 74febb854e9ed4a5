using System.ExtensionMethods;
using fenvivik.GameplayElements.Beatmaps;
using fenvivik.GameplayElements.Scoring;
using fenvivik.Helpers;
using fenvivik_common;
using fenvivik.GameplayElements.Beatmaps.Constants;
using fenvivik.GameModes.Play;
internal sealed class DifficultyTracker
{
    internal DifficultyTracker(LaneMarker marker)
    {
        Owner = marker;
        // One previous value and one current value for each entry in the scoring list. Both start
        // at zero.
        previousValues = new double[marker.Game.Scoring.Columns.Count];
        currentValues = new double[marker.Game.Scoring.Columns.Count];
        for (int i = 0; i < marker.Game.Scoring.Columns.Count; i++)
        {
            previousValues[i] = 0;
            currentValues[i] = 0;
        }
    }
    internal LaneMarker Owner;
    internal static readonly double DecayFactor = 0.125;
    internal static readonly double ThresholdFactor = 0.3;
    private double[] currentValues;
    private double[] previousValues;
    internal double multiplier = 1;

    /// <summary>
    /// The overall strain across all columns.
    /// </summary>
    internal double Strain2;

    /// <summary>
    /// This note's own column strain.
    /// </summary>
    internal double GetStrain()
    {
        return currentValues[Owner.ColumnIndex];
    }

    /// <summary>
    /// Carries the previous note's column strains (decayed by DecayFactor per second) and overall strain
    /// (decayed by ThresholdFactor per second) to this note and adds this note to both. previousValues
    /// keeps each column's last end time; a note under a hold still running in another column weighs more.
    /// </summary>
    internal void CalculateStrains(DifficultyTracker previous, double timeRate)
    {
        double elapsed = (Owner.StartTime - previous.Owner.StartTime) / timeRate / 1000;
        double columnDecay = System.Math.Pow(DecayFactor, elapsed);
        for (int i = 0; i < currentValues.Length; i++)
        {
            currentValues[i] = previous.currentValues[i] * columnDecay;
            previousValues[i] = previous.previousValues[i];
            if (i != Owner.ColumnIndex && previousValues[i] > Owner.StartTime && previousValues[i] < Owner.EndTime)
                multiplier = 1.25;
        }
        currentValues[Owner.ColumnIndex] += 3.0 * multiplier;
        previousValues[Owner.ColumnIndex] = Owner.EndTime;
        Strain2 = previous.Strain2 * System.Math.Pow(ThresholdFactor, elapsed) + 2.0 * multiplier;
    }
}
