/*
 * A hit object over a set of lanes. The constructor stores position, time, sound and chord flags
 * and the lane mask, then counts the active lanes and remembers the highest active index. It
 * reports no combo number, keeps its new-combo flag in its own field and ends where it starts.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using fenvivik.GameplayElements.HitObjects;

internal sealed class SliderHitObject : HitObjectBase2
{
    internal List<LaneMarker> NodeObjects;
    private ChordFlags chordFlags;
    private bool[] lanes;
    private int activeLaneCount;
    private int lastActiveLane;
    private PatternGenerator pattern;
    private bool newCombo;

    public SliderHitObject(HitObjectManager manager, Vector2 position, int startTime, HitObjectSoundType soundType, ChordFlags flags, bool[] activeLanes)
        : base(manager)
    {
        NodeObjects = new List<LaneMarker>();
        chordFlags = flags;
        // Holds the caller's array, not a copy.
        lanes = activeLanes;
        Position = position;
        BasePosition = position;
        StartTime = startTime;
        SoundType = soundType;

        // [false, true, true, false] gives a count of 2 and a last lane of 2; with no active lane,
        // both stay 0.
        for (int i = 0; i < activeLanes.Length; i++)
        {
            if (activeLanes[i])
            {
                activeLaneCount++;
                lastActiveLane = i;
            }
        }
    }

    public override int ComboNumber
    {
        get
        {
            // Always 0; the setter discards any value.
            return 0;
        }
        set
        {
        }
    }

    public override bool NewCombo
    {
        get
        {
            return newCombo;
        }
        set
        {
            // Stored locally, so it is independent of any flag in Type.
            newCombo = value;
        }
    }

    public override Vector2 EndPosition
    {
        get
        {
            // Ends where it starts; assignments are ignored.
            return Position;
        }
        set
        {
        }
    }
}
