/*
 * IsStorageEmpty copies the start and end values and times of every fade transformation on the
 * first changed timeline item into the base action's lists; ApplyState lets the base restore a
 * state, then selects that item again.
 */
using System.Collections.Generic;
using fenvivik.GameModes.Edit.Records;

/// <summary>
/// Fade values of the first changed storyboard object; the base swap restores them.
/// </summary>
internal sealed class ModifyFadeEvent : ValueSwapAction
{
    internal ModifyFadeEvent(EventRecord record, Modifier modifier) : base(record, modifier)
    {
        Type = ActionType.Fade;
    }

    /// <summary>
    /// Throws without new data; the old-value lists are made fresh only when initialisation is
    /// asked for. Returns true in every case that does not throw.
    /// </summary>
    internal override bool IsStorageEmpty()
    {
        if (!hasNewData) throw new NotEnoughObjectsException(StringTable.Lookup(1402524154));
        if (initializeStorage)
        {
            oldStartValues = new List<float>();
            oldEndValues = new List<float>();
            Initialize();
        }
        TimelineItem item = (TimelineItem)changedObjects[0];
        AddedObjects = item.Sprite.Transformations.FindAll(t => t.Type == TransformType.Fade);
        foreach (Transformation t in AddedObjects)
        {
            oldStartValues.Add(t.Value);
            oldEndValues.Add(t.EndValue);
            startOffsets.Add(t.StartTime);
            endOffsets.Add(t.EndTime);
        }
        return true;
    }

    /// <summary>
    /// False when the item had no fade transformations, leaving nothing to restore.
    /// </summary>
    internal override bool HasBackupData()
    {
        return AddedObjects.Count > 0;
    }

    internal override void ApplyState(State state)
    {
        base.ApplyState(state);
        SelectStoryboardObject((TimelineItem)changedObjects[0]);
    }
}
