internal sealed partial class RotateAction : ValueSwapAction
{
    internal RotateAction(fenvivik.GameModes.Edit.Records.EventRecord record, fenvivik.GameModes.Edit.Records.Modifier modifier) : base(record, modifier)
    {
        this.Type = fenvivik.GameModes.Edit.Records.ActionType.Rotate;
    }

    /// <summary>
    /// Throws NotEnoughObjectsException when the record has no new data. Otherwise it captures the
    /// first changed item's sprite rotation and every rotation transformation on that sprite.
    /// </summary>
    internal override bool IsStorageEmpty()
    {
        if (!this.hasNewData)
        {
            throw new fenvivik.GameModes.Edit.Records.Action.NotEnoughObjectsException(StringTable.Lookup(1402524154));
        }

        // When initializeStorage is set, the value lists are replaced and Initialize runs before
        // anything is stored.
        if (this.initializeStorage)
        {
            this.ResetStoredValues();
        }

        TimelineItem item = (TimelineItem)this.changedObjects[0];

        this.previousRotation = item.Sprite.Rotation;
        this.AddedObjects = item.Sprite.Transformations.FindAll(RotateAction.SelectionFilterCache.RotateFilter ?? (RotateAction.SelectionFilterCache.RotateFilter = new System.Predicate<Transformation>(RotateAction.SelectionFilterCache.Instance.IsRotation)));
        // Each rotation's start value, end value, start time and end time go into four parallel
        // lists, so index i in each list belongs to the i-th entry of AddedObjects.
        this.AddedObjects.ForEach(new System.Action<Transformation>(this.BackupTransformation));

        return true;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal override bool HasBackupData()
    {
        return true;
    }

    internal override void ApplyState(fenvivik.GameModes.Edit.Records.State state)
    {
        // The base swap runs first; the sprite's own rotation is then set to the value captured in
        // IsStorageEmpty.
        base.ApplyState(state);

        TimelineItem item = (TimelineItem)this.changedObjects[0];
        item.Sprite.Rotation = this.previousRotation;
        this.SelectStoryboardObject(item);
    }

    private float previousRotation;

    [System.Serializable]
    private sealed partial class SelectionFilterCache
    {
        /// <summary>
        /// Filled on first use by IsStorageEmpty and reused after that.
        /// </summary>
        public static System.Predicate<Transformation> RotateFilter;

        public static readonly RotateAction.SelectionFilterCache Instance = new RotateAction.SelectionFilterCache();


        public SelectionFilterCache()
        {
        }
    }

    private void ResetStoredValues()
    {
        this.oldStartValues = new System.Collections.Generic.List<float>();
        this.oldEndValues = new System.Collections.Generic.List<float>();
        this.Initialize();
    }

    private void BackupTransformation(Transformation t)
    {
        this.oldStartValues.Add(t.Value);
        this.oldEndValues.Add(t.EndValue);
        this.startOffsets.Add(t.StartTime);
        this.endOffsets.Add(t.EndTime);
    }

    private sealed partial class SelectionFilterCache
    {
        /// <summary>
        /// Matches every rotation transformation, whatever its values.
        /// </summary>
        internal bool IsRotation(Transformation t)
        {
            return t.Type == TransformType.Rotation;
        }
    }
}
