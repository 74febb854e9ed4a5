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
        previousValues = new double[marker.Game.Scoring.eyh.Count];
        currentValues = new double[marker.Game.Scoring.eyh.Count];
        for (int i = 0; i < marker.Game.Scoring.eyh.Count; i++)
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
}
