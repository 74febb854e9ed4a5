/*
 * An undoable scale of a storyboard item. Before the change it records the sprite's scale and the
 * start and end values and times of its Scale transformations. Undoing runs the base swap, then
 * restores the sprite's scale and selects the item.
 */
using Microsoft.Xna.Framework;
using fenvivik.GameModes.Edit.Records;
using fenvivik_common.Helpers;
using System.Runtime.CompilerServices;
using System;
internal sealed partial class ScaleObjectsAction : ValueSwapAction
{
    internal ScaleObjectsAction(EventRecord record, Modifier modifier) : base(record, modifier)
    {
        Type = ActionType.Scale;
    }
    internal override bool IsStorageEmpty()
    {
        if (!hasNewData)
        {
            throw new NotEnoughObjectsException("Scale requires at least one layer, none found");
        }
        if (initializeStorage)
        {
            ResetStoredValues();
        }
        // Only the first changed object is used, and it must be a TimelineItem or the cast throws.
        TimelineItem item = (TimelineItem)changedObjects[0];
        originalScale = item.Sprite.Scale;
        // The predicate is built once into a static field and keeps only Scale transformations.
        AddedObjects = item.Sprite.Transformations.FindAll(FilterCache.Filter ?? (FilterCache.Filter = new Predicate<Transformation>(FilterCache.Instance.IsScale)));
        // Each matching transformation is handed to BackupTransformation, one by one.
        AddedObjects.ForEach(BackupTransformation);
        return true;
    }
    private float originalScale;
    [SpecialName]
    internal override bool HasBackupData()
    {
        return true;
    }
    internal override void ApplyState(State state)
    {
        // The base swap comes first; the scale is then set from the value saved in IsStorageEmpty.
        base.ApplyState(state);
        TimelineItem item = (TimelineItem)changedObjects[0];
        item.Sprite.Scale = originalScale;
        SelectStoryboardObject(item);
    }

    [Serializable]
    private sealed partial class FilterCache
    {
        public static Predicate<Transformation> Filter;
        public static readonly FilterCache Instance = new FilterCache();
    }

    private void ResetStoredValues()
    {
        oldStartValues = new System.Collections.Generic.List<float>();
        oldEndValues = new System.Collections.Generic.List<float>();
        Initialize();
    }

    /// <summary>
    /// The four lists grow in step, so index k in each belongs to the kth matching transformation.
    /// </summary>
    private void BackupTransformation(Transformation t)
    {
        oldStartValues.Add(t.Value);
        oldEndValues.Add(t.EndValue);
        startOffsets.Add(t.StartTime);
        endOffsets.Add(t.EndTime);
    }

    private sealed partial class FilterCache
    {
        internal bool IsScale(Transformation t)
        {
            return t.Type == TransformType.Scale;
        }
    }
}
