/*
 * Records and restores the timeline positions of storyboard items so a move edit can be undone and
 * redone. With VariableChanges set, IsStorageEmpty snapshots per-object lists of Time, Index and,
 * for break periods, their flagged and highlighted states. Without it, only the first item's Time
 * and Index are kept. backupDataPresent compares the snapshot with the live items. ApplyState
 * swaps stored and live values through ListHelper.Swap or, without VariableChanges, shifts every
 * item back by the first item's offset and keeps the old position, so a second call reverses the
 * first.
 */
using System.Collections.Generic;
using fenvivik.GameModes.Edit.Records;
using fenvivik.Helpers;

sealed class MoveTimelineAction2 : EventAction
{
    /// <summary>
    /// Time and Index of the first changed item, used only when VariableChanges is off.
    /// </summary>
    int startTime;
    int endTime;
    List<bool> flaggedStates;
    List<bool> highlightedStates;

    internal MoveTimelineAction2(EventRecord record, Modifier changes) : base(record, changes)
    {
        Type = ActionType.MoveTimeline;
    }

    internal override bool IsStorageEmpty()
    {
        // Throws rather than returning false when there is nothing new to record.
        if (!hasNewData) throw new NotEnoughObjectsException(StringTable.Lookup(1402524154));

        // Starts at storageIndex, so a later call appends only the objects added since the last
        // snapshot.
        int index = storageIndex;
        TimelineItem item = (TimelineItem)changedObjects[index];
        // The item at storageIndex decides break handling, which then applies to every item in the
        // loop.
        bool isBreak = item.MediaType == StoryboardLayerType.Break;

        if (HasModifier(Modifier.VariableChanges))
        {
            BreakPeriod breakPeriod;

            if (HasModifier(Modifier.MoveBoth))
            {
                // Lists are created only when initializeStorage is set; otherwise entries are
                // appended to the existing ones.
                if (initializeStorage) Initialize();

                // Flag lists exist only for break items, and the loop below touches them only
                // then.
                if (isBreak && initializeStorage)
                {
                    flaggedStates = new List<bool>();
                    highlightedStates = new List<bool>();
                }

                for (; index < changedObjects.Count; index++)
                {
                    item = (TimelineItem)changedObjects[index];
                    // Time goes to startOffsets and Index to endOffsets, at the same position as
                    // the object.
                    startOffsets.Add(item.Time);
                    endOffsets.Add(item.Index);

                    if (isBreak)
                    {
                        breakPeriod = (BreakPeriod)item;
                        flaggedStates.Add(breakPeriod.IsFlagged);
                        highlightedStates.Add(breakPeriod.IsHighlighted);
                    }
                }
            }
            else if (HasModifier(Modifier.MoveStart))
            {
                if (initializeStorage)
                {
                    startOffsets = new List<int>();
                    flaggedStates = new List<bool>();
                }

                for (; index < changedObjects.Count; index++)
                {
                    // This branch casts every object to BreakPeriod, so it expects break periods
                    // only; any other item throws InvalidCastException.
                    breakPeriod = (BreakPeriod)changedObjects[index];
                    startOffsets.Add(breakPeriod.Time);
                    flaggedStates.Add(breakPeriod.IsFlagged);
                }
            }
            else
            {
                if (initializeStorage)
                {
                    endOffsets = new List<int>();
                    highlightedStates = new List<bool>();
                }

                for (; index < changedObjects.Count; index++)
                {
                    breakPeriod = (BreakPeriod)changedObjects[index];
                    endOffsets.Add(breakPeriod.Index);
                    highlightedStates.Add(breakPeriod.IsHighlighted);
                }
            }
        }
        else
        {
            // Only the first object's values are kept. ApplyState shifts the rest by the same
            // amount.
            item = (TimelineItem)changedObjects[0];
            startTime = item.Time;
            endTime = item.Index;
        }

        return true;
    }

    internal override bool HasBackupData() => backupDataPresent;
    private bool backupDataPresent
    {
        get
        {
            // Returns true at the first object whose live value differs from the snapshot entry at
            // the same index.
            if (HasModifier(Modifier.VariableChanges))
            {
                int index = 0;

                if (HasModifier(Modifier.MoveBoth))
                {
                    foreach (TimelineItem item in changedObjects)
                    {
                        if (startOffsets[index] != item.Time || endOffsets[index] != item.Index) return true;
                        index++;
                    }
                    return false;
                }

                if (HasModifier(Modifier.MoveStart))
                {
                    foreach (TimelineItem item in changedObjects)
                    {
                        if (startOffsets[index] != item.Time) return true;
                        index++;
                    }
                    return false;
                }

                foreach (TimelineItem item in changedObjects)
                {
                    if (endOffsets[index] != item.Index) return true;
                    index++;
                }
                return false;
            }

            // Without VariableChanges the first item's Time stands for the whole group, or its
            // Index when only the end moved. Any other modifier counts as changed.
            if (HasModifier(Modifier.None) || HasModifier(Modifier.MoveStart) || HasModifier(Modifier.MoveBoth))
                return ((TimelineItem)changedObjects[0]).Time != startTime;

            if (HasModifier(Modifier.MoveEnd))
                return ((TimelineItem)changedObjects[0]).Index != endTime;

            return true;
        }
    }

    internal override void ApplyState(State state)
    {
        if (HasModifier(Modifier.VariableChanges))
        {
            if (HasModifier(Modifier.MoveBoth))
            {
                // As in IsStorageEmpty, the first item alone decides break handling.
                bool isBreak = ((TimelineItem)changedObjects[0]).MediaType == StoryboardLayerType.Break;
                int index = 0;

                foreach (TimelineItem item in changedObjects)
                {
                    // Each list entry is paired by reference with the field of the item at the
                    // same position in changedObjects.
                    ListHelper.Swap(startOffsets, index, ref item.Time);
                    ListHelper.Swap(endOffsets, index, ref item.Index);

                    if (isBreak)
                    {
                        BreakPeriod breakPeriod = (BreakPeriod)item;
                        ListHelper.Swap(flaggedStates, index, ref breakPeriod.IsFlagged);
                        ListHelper.Swap(highlightedStates, index, ref breakPeriod.IsHighlighted);
                    }

                    index++;
                }
            }
            else if (HasModifier(Modifier.MoveStart))
            {
                bool isBreak = ((TimelineItem)changedObjects[0]).MediaType == StoryboardLayerType.Break;
                int index = 0;

                foreach (TimelineItem item in changedObjects)
                {
                    ListHelper.Swap(startOffsets, index, ref item.Time);

                    if (isBreak)
                    {
                        BreakPeriod breakPeriod = (BreakPeriod)item;
                        ListHelper.Swap(flaggedStates, index, ref breakPeriod.IsFlagged);
                    }

                    index++;
                }
            }
            else
            {
                bool isBreak = ((TimelineItem)changedObjects[0]).MediaType == StoryboardLayerType.Break;
                int index = 0;

                foreach (TimelineItem item in changedObjects)
                {
                    ListHelper.Swap(endOffsets, index, ref item.Index);

                    if (isBreak)
                    {
                        BreakPeriod breakPeriod = (BreakPeriod)item;
                        ListHelper.Swap(highlightedStates, index, ref breakPeriod.IsHighlighted);
                    }

                    index++;
                }
            }
        }
        else if (HasModifier(Modifier.None) || HasModifier(Modifier.MoveStart))
        {
            TimelineItem first = (TimelineItem)changedObjects[0];
            // For example, with startTime 1000 and the first item now at 1500, delta is 500.
            // startTime becomes 1500 and every item moves back 500. A second call sees delta -500
            // and moves them forward again.
            int delta = first.Time - startTime;
            startTime = first.Time;

            foreach (TimelineItem item in changedObjects)
                item.Time -= delta;
        }
        else if (HasModifier(Modifier.MoveBoth))
        {
            TimelineItem first = (TimelineItem)changedObjects[0];
            int delta = first.Time - startTime;
            startTime = first.Time;
            // endTime takes the first item's Index before the shift, so the next call can compute
            // its way back.
            endTime = first.Index;

            foreach (TimelineItem item in changedObjects)
            {
                // Only these four item types move. Any other item in the group keeps its times.
                if (item is PlaybackPoint || item is TextureSprite || item is AnimatedSprite || item is VideoEntry)
                {
                    item.Time -= delta;
                    item.Index -= delta;

                    if (item.Sprite != null)
                    {
                        // Transformations, modifier effects and keyed range effects move by the
                        // same delta, so they stay lined up with the item.
                        foreach (Transformation t in item.Sprite.Transformations)
                        {
                            t.StartTime -= delta;
                            t.EndTime -= delta;
                        }

                        if (item.Sprite.Modifiers != null)
                        {
                            foreach (ModifierEffect effect in item.Sprite.Modifiers)
                                effect.Time -= delta;
                        }
                    }

                    foreach (List<RangeEffect> effects in item.EventsByKey.Values)
                    {
                        foreach (RangeEffect effect in effects)
                        {
                            effect.Time -= delta;
                            effect.minValue -= delta;
                            effect.maxValue -= delta;
                        }
                    }
                }
            }
        }
        else if (HasModifier(Modifier.MoveEnd))
        {
            TimelineItem first = (TimelineItem)changedObjects[0];
            // The same toggle as the start case, but on Index alone.
            int delta = first.Index - endTime;
            endTime = first.Index;

            foreach (TimelineItem item in changedObjects)
                item.Index -= delta;
        }
    }
}
