/*
 * Converts objects into mania notes: each object's x position picks a column, and Advance tracks
 * the last note to tag the next one as a chord or a first note. Circles become single notes and
 * hold objects become hold notes. Sliders and spinners become grouped objects that receive a copy
 * of the current column mask and the chord flags. The random generators are seeded from the
 * beatmap's difficulty values, and the column count comes from the key count for the beatmap and
 * active mods.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using fenvivik_common;
using fenvivik_common.Helpers;
using fenvivik.GameplayElements.HitObjects;

internal sealed partial class PatternGenerator : HitObjectFactory
{
    private Vector2 lastPosition;
    private int lastTime;
    private int lastColumn;
    private bool[] columns;
    private List<int> history;
    /// <summary>
    /// The constructor reseeds primary and secondary with the same difficulty-based seed; tertiary
    /// keeps its fixed seed.
    /// </summary>
    internal FastRandom PrimaryRandom = new FastRandom(1337);
    internal FastRandom SecondaryRandom = new FastRandom(1337);
    internal FastRandom TertiaryRandom = new FastRandom(10086);
    private double nextTime = int.MaxValue;
    private ChordFlags chordFlags = ChordFlags.Normal;

    public PatternGenerator(HitObjectManager manager) : base(manager)
    {
        // Playback is enabled outside replays, and in a replay only when the replayed score has
        // Autoplay.
        if (Context.Renderer != null)
            TimingValues.SetPlaybackEnabled(!InputState.IsReplayMode() || InputState.CurrentScore != null && ModState.HasMod(InputState.CurrentScore.Mods, Mods.Autoplay));

        // Example: HP 5, CS 4, OD 8 and AR 9 give round(9) * 20 = 180, plus (int)329.6 = 329, plus
        // 9, for a seed of 518.
        int seed = (int)Math.Round(Context.Beatmap.DifficultyHpDrainRate + Context.Beatmap.DifficultyCircleSize) * 20
                   + (int)(Context.Beatmap.DifficultyOverall * 41.2)
                   + (int)Math.Round(Context.Beatmap.DifficultyApproachRate);
        PrimaryRandom.Reinitialise(seed);
        SecondaryRandom.Reinitialise(seed);
        history = new List<int>(7);
        ResetPattern(Vector2.Zero, 0);
        // The array is allocated last; GetColumn and Advance index it, and ResetPattern above does
        // not touch it.
        columns = new bool[ManiaStage.GetKeyCount(Context.Beatmap, Context.ActiveMods)];
    }

    /// <summary>
    /// The column a playfield x position falls in, the 512-wide field split evenly.
    /// </summary>
    internal int GetColumn(Vector2 position)
    {
        // Example: x = 300 with 7 columns gives 300 * 7 / 512 = 4.1, so column 4. x = 512 gives 7
        // and is clamped to 6, and a negative x becomes 0.
        return Math.Max(0, Math.Min(columns.Length - 1, (int)(position.X * columns.Length / 512f)));
    }

    internal void ResetPattern(Vector2 position, int time)
    {
        lastPosition = position;
        lastTime = time;
        lastColumn = -1;
        history.Clear();
        chordFlags = ChordFlags.Normal;
    }

    /// <summary>
    /// Notes closer than a quarter second to the last one form a chord with it.
    /// </summary>
    private void Advance(Vector2 position, int time, int column)
    {
        // After a reset lastColumn is -1, so the next note is always a first note.
        chordFlags = time - lastTime < 250 && lastColumn >= 0 ? ChordFlags.Chord : ChordFlags.FirstNote;
        Array.Clear(columns, 0, columns.Length);
        // The mask holds only the current column; sliders and spinners take a clone so later notes
        // do not change theirs.
        columns[column] = true;
        lastPosition = position;
        lastTime = time;
        lastColumn = column;
        history.Add(column);
        // History keeps the last seven columns and drops the oldest first.
        if (history.Count > 7)
            history.RemoveAt(0);
    }

    internal override HitObjectBase2 CreateCircle(Vector2 position, int startTime, bool newCombo, HitObjectSoundType soundType, int comboOffset, HitObjectItem sampleSet, HitObjectItem additionSet, CustomSet customSet, int volume, string sampleFile)
    {
        int column = GetColumn(position);
        Advance(position, startTime, column);
        return ApplySamples(new LaneMarker(Context, column, startTime, soundType) { ColumnIndex = column }, sampleSet, additionSet, customSet, sampleFile);
    }

    internal override TimedHitObject CreateSlider(Vector2 position, int startTime, bool newCombo, HitObjectSoundType soundType, CurveType curveType, int repeatCount, double length, List<Vector2> points, List<HitObjectSoundType> soundTypes, int comboOffset, HitObjectItem sampleSet, HitObjectItem additionSet, List<HitObjectItem> sampleSets, List<HitObjectItem> additionSets, CustomSet customSet, int volume, string sampleFile)
    {
        Advance(position, startTime, GetColumn(position));
        // The repeat count is raised to at least 1.
        BezierSlider slider = new BezierSlider(Context, position, startTime, soundType, Math.Max(1, repeatCount), length, points, soundTypes, chordFlags, (bool[])columns.Clone());
        return ApplySamples(slider, sampleSet, additionSet, customSet, sampleFile);
    }

    internal override SpinnerObject CreateSpinner(int startTime, int endTime, HitObjectSoundType soundType, HitObjectItem sampleSet, HitObjectItem additionSet, CustomSet customSet, int volume, string sampleFile)
    {
        // A spinner has no position of its own, so it is placed at the field centre in the middle
        // column, for example column 3 of 7.
        Advance(new Vector2(256, 192), startTime, columns.Length / 2);
        return ApplySamples(new HitObjectGroup(Context, startTime, endTime, soundType, chordFlags, (bool[])columns.Clone()), sampleSet, additionSet, customSet, sampleFile);
    }

    /// <summary>
    /// A mania hold note: held from its start until its end time in the column of its x position.
    /// </summary>
    internal override HitObjectBase2 CreateNewComboCircle(Vector2 position, int startTime, int endTime, bool newCombo, HitObjectSoundType soundType, int comboOffset, HitObjectItem sampleSet, HitObjectItem additionSet, CustomSet customSet, int volume, string sampleFile)
    {
        int column = GetColumn(position);
        Advance(position, startTime, column);
        return ApplySamples(new HoldNote(Context, column, startTime, endTime, soundType) { ColumnIndex = column }, sampleSet, additionSet, customSet, sampleFile);
    }
}
