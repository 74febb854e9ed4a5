/*
 * Spinner-based object that counts the active columns, keeping the array by reference and starting
 * with an empty Hits list of lane markers. When the count equals the stage's column count,
 * FirstNote is cleared from the flags; for example, four true entries on a four-column stage.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using fenvivik.GameplayElements.HitObjects;

internal sealed class HitObjectGroup : SpinnerObject
{
    internal List<LaneMarker> Hits;
    private bool[] columns;
    private int columnCount;
    private ChordFlags flags;

    internal HitObjectGroup(HitObjectManager manager, int startTime, int endTime, HitObjectSoundType soundType, ChordFlags chordFlags, bool[] activeColumns) : base(manager, startTime, endTime, soundType)
    {
        this.columns = activeColumns;
        for (int i2 = 0; i2 < activeColumns.Length; i2++)
        {
            if (activeColumns[i2])
            {
                this.columnCount++;
            }
        }
        this.flags = chordFlags;
        if (this.columnCount == this.Game.Scoring.Columns.Count)
        {
            this.flags &= ~ChordFlags.FirstNote;
        }
        this.Hits = new List<LaneMarker>();
    }
}
