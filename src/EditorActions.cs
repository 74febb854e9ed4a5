/*
 * Undo and redo records for editor changes: bookmarks, sprite tweens, rotations, kiai and
 * new-combo flags, removed timing points, gamefield and hit-object moves, and transformation
 * colours. Where an action keeps a snapshot, IsStorageEmpty captures the values about to change,
 * and several of them throw NotEnoughObjectsException when hasNewData is false. HasBackupData
 * reports whether there is something to restore, and ApplyState puts it back. The swap-style
 * actions exchange live and saved values, so each call reverses the one before and undo and redo
 * share a single path. Saved lists are read by position in changedObjects, so capture and apply
 * must walk the same objects in the same order.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using fenvivik;

/// <summary>
/// Bookmark times sit in addedObjects as ints; nothing is snapshotted, because undo and redo only
/// remove or re-add those times in ComboNumbers.
/// </summary>
internal sealed class AddBookmarkAction : fenvivik.GameModes.Edit.Records.BookmarkAction {
    internal AddBookmarkAction(fenvivik.GameModes.Edit.Records.BookmarkRecord record, fenvivik.GameModes.Edit.Records.Modifier modifier) : base(record, modifier) {
        Type = fenvivik.GameModes.Edit.Records.ActionType.Add;
    }
    internal override bool IsStorageEmpty()
    {
        return true;
    }
    [System.Runtime.CompilerServices.SpecialName]
    internal override bool HasBackupData()
    {
        // An add that recorded no times reports no backup data.
        return addedObjects.Count > 0;
    }
    internal override void ApplyState(fenvivik.GameModes.Edit.Records.State state)
    {
        switch (state)
        {
        case fenvivik.GameModes.Edit.Records.State.Undo:
            foreach (int time in addedObjects)
            {
                // List.Remove drops only the first matching entry, so a time listed twice in
                // ComboNumbers loses one copy per recorded time.
                ActiveManager.ComposeStore.ComboNumbers.Remove(time);
            }
            break;
        case fenvivik.GameModes.Edit.Records.State.Redo:
            foreach (int time in addedObjects)
            {
                ActiveManager.ComposeStore.ComboNumbers.Add(time);
            }
            break;
        }
        // Redo appends times at the end, so the sort restores ascending order; it also runs after
        // undo, where removal alone keeps the order.
        ActiveManager.ComposeStore.ComboNumbers.Sort();
    }
}

/// <summary>
/// Records a change to the first changed item's sprite velocity, scale and tint; other items in
/// changedObjects are not touched.
/// </summary>
internal sealed class SpriteTweenAction : fenvivik.GameModes.Edit.Records.EventAction {
    /// <summary>
    /// Snapshot of the sprite, filled by IsStorageEmpty and exchanged with the live values by every
    /// ApplyState.
    /// </summary>
    private Microsoft.Xna.Framework.Vector2 savedVelocity;
    private float savedScale;
    private Microsoft.Xna.Framework.Graphics.Color savedTint;

    internal SpriteTweenAction(fenvivik.GameModes.Edit.Records.EventRecord record, fenvivik.GameModes.Edit.Records.Modifier modifier) : base(record, modifier) {
        Type = fenvivik.GameModes.Edit.Records.ActionType.Tween;
    }
    internal override bool IsStorageEmpty()
    {
        // Only the first changed object is captured, and it must be a TimelineItem or the cast
        // throws InvalidCastException.
        TimelineItem first = (TimelineItem) changedObjects[0];

        savedVelocity = first.Sprite.Velocity;
        savedScale = first.Sprite.Scale;
        savedTint = first.Sprite.Tint;

        return true;
    }
    [System.Runtime.CompilerServices.SpecialName]
    internal override bool HasBackupData()
    {
        // Always true: the snapshot is never compared with the live sprite, so an unchanged tween
        // still counts as having backup data.
        return true;
    }
    /// <summary>
    /// Swaps the sprite values with the snapshot, so the same call serves undo and redo; the state
    /// argument is not consulted.
    /// </summary>
    internal override void ApplyState(fenvivik.GameModes.Edit.Records.State state)
    {
        TimelineItem item = (TimelineItem) changedObjects[0];
        Microsoft.Xna.Framework.Vector2 currentVelocity = item.Sprite.Velocity;
        float currentScale = item.Sprite.Scale;
        Microsoft.Xna.Framework.Graphics.Color currentTint = item.Sprite.Tint;
        item.Sprite.Velocity = savedVelocity;
        item.Sprite.Scale = savedScale;
        item.Sprite.Tint = savedTint;
        savedVelocity = currentVelocity;
        savedScale = currentScale;
        savedTint = currentTint;
        SelectStoryboardObject(item);
    }
}

/// <summary>
/// Fixed turns are replayed by calling the mode layer's rotate methods in the same or opposite
/// direction, so they keep no stored positions; only Arbitrary rotations use the
/// ScaleHitObjectAction snapshot.
/// </summary>
internal sealed class RotateHitObjectAction : ScaleHitObjectAction {
    internal RotateHitObjectAction(fenvivik.GameModes.Edit.Records.HitObjectRecord record, fenvivik.GameModes.Edit.Records.Modifier modifier = fenvivik.GameModes.Edit.Records.Modifier.None) : base(record, modifier) {
        Type = fenvivik.GameModes.Edit.Records.ActionType.Rotate;
    }
    internal override bool IsStorageEmpty()
    {
        // For a fixed rotation the result is true without touching base storage; the base capture
        // runs only under Arbitrary.
        return !HasModifier(fenvivik.GameModes.Edit.Records.Modifier.Arbitrary) || base.IsStorageEmpty();
    }
    [System.Runtime.CompilerServices.SpecialName]
    internal override bool HasBackupData()
    {
        // A fixed rotation likewise always reports backup data, while Arbitrary asks the base
        // comparison.
        return !HasModifier(fenvivik.GameModes.Edit.Records.Modifier.Arbitrary) || base.HasBackupData();
    }
    internal override void ApplyState(fenvivik.GameModes.Edit.Records.State state)
    {
        EditorMode2 e = ActiveManager.Editor;
        // Modifiers are tested in this order, so Clockwise wins if several are set; with none of
        // the three, ApplyState does nothing.
        if (HasModifier(fenvivik.GameModes.Edit.Records.Modifier.Clockwise))
        {
            switch (state)
            {
            case fenvivik.GameModes.Edit.Records.State.Undo:
                // Undoing a clockwise turn rotates anticlockwise through Mutate; redo repeats the
                // clockwise turn.
                Mutate(new fenvivik_common.Helpers.VoidDelegate(e.ModeLayer.RotateAntiClockwise));
                break;
            case fenvivik.GameModes.Edit.Records.State.Redo:
                Mutate(new fenvivik_common.Helpers.VoidDelegate(e.ModeLayer.RotateClockwise));
                break;
            }
        }
        else if (HasModifier(fenvivik.GameModes.Edit.Records.Modifier.CounterClockwise))
        {
            switch (state)
            {
            case fenvivik.GameModes.Edit.Records.State.Undo:
                Mutate(new fenvivik_common.Helpers.VoidDelegate(e.ModeLayer.RotateClockwise));
                break;
            case fenvivik.GameModes.Edit.Records.State.Redo:
                Mutate(new fenvivik_common.Helpers.VoidDelegate(e.ModeLayer.RotateAntiClockwise));
                break;
            }
        }
        else if (HasModifier(fenvivik.GameModes.Edit.Records.Modifier.Arbitrary)) {
            base.ApplyState(state);
        }
    }
}

internal sealed partial class ChangeKiaiAction : fenvivik.GameModes.Edit.Records.TimingAction {
    /// <summary>
    /// One saved kiai flag per changed timing point, in changedObjects order; after each ApplyState
    /// the list holds the state that is not live.
    /// </summary>
    private List<bool> kiaiStates;

    internal ChangeKiaiAction(fenvivik.GameModes.Edit.Records.TimingRecord record, fenvivik.GameModes.Edit.Records.Modifier modifier) : base(record, modifier) {
        Type = fenvivik.GameModes.Edit.Records.ActionType.ChangeKiai;
    }
    internal override bool IsStorageEmpty()
    {
        if (!hasNewData)
            throw new fenvivik.GameModes.Edit.Records.Action.NotEnoughObjectsException(StringTable.Lookup(1402524154));

        if (initializeStorage)
            kiaiStates = new List<bool>();

        // BackupKiai appends each point's current flag, so its call order must match the foreach
        // order used by HasBackupData and ApplyState.
        Mutate(new fenvivik.GameModes.Edit.Records.TimingAction.ChangedObjectHandler(BackupKiai));
        return true;
    }
    internal override void ReleaseStorage() {
        removeList.Add(kiaiStates);

        base.ReleaseStorage();
    }
    [System.Runtime.CompilerServices.SpecialName]
    internal override bool HasBackupData()
    {
        int index = 0;
        foreach (TimingPoint point in changedObjects)
        {
            // True at the first point whose live flag differs from the snapshot; a list shorter
            // than changedObjects throws ArgumentOutOfRangeException.
            if (point.IsKiai() != kiaiStates[index])
                return true;

            index++;
        }

        return false;
    }
    internal override void ApplyState(fenvivik.GameModes.Edit.Records.State state)
    {
        int index = 0;
        foreach (TimingPoint point in changedObjects)
        {
            // Exchange of live and saved flags: saved false and live true leaves the point false
            // and the list holding true for the next call.
            bool d = point.IsKiai();
            point.SetKiai(kiaiStates[index]);
            kiaiStates[index] = d;
            index++;
        }
    }
}

/// <summary>
/// The removed points stay in removedObjects, so undo and redo move the same instances in and out
/// of the global timing list.
/// </summary>
internal sealed class RemoveTimingPointAction : fenvivik.GameModes.Edit.Records.TimingAction {
    internal RemoveTimingPointAction(fenvivik.GameModes.Edit.Records.TimingRecord record, fenvivik.GameModes.Edit.Records.Modifier modifier) : base(record, modifier) {
        Type = fenvivik.GameModes.Edit.Records.ActionType.Remove;
    }

    internal override bool IsStorageEmpty()
    {
        return true;
    }
    [System.Runtime.CompilerServices.SpecialName]
    internal override bool HasBackupData()
    {
        return removedObjects.Count > 0;
    }
    internal override void ApplyState(fenvivik.GameModes.Edit.Records.State state)
    {
        switch (state)
        {
        case fenvivik.GameModes.Edit.Records.State.Undo:
            foreach (TimingPoint point in removedObjects)
                TimingHelper.GetTimingPoints().Add(point);
            TimingHelper.SortTimingPoints();
            TimingHelper.RefreshTimingPoints(true);
            break;
        case fenvivik.GameModes.Edit.Records.State.Redo:
            foreach (TimingPoint point in removedObjects)
                TimingHelper.GetTimingPoints().Remove(point);
            TimingHelper.SortTimingPoints();
            TimingHelper.RefreshTimingPoints(false);
            break;
        }
    }
}

internal sealed partial class MoveGamefieldAction2 : SwapActionBase {
    internal MoveGamefieldAction2(fenvivik.GameModes.Edit.Records.EventRecord record, fenvivik.GameModes.Edit.Records.Modifier modifier) : base(record, modifier) {
        Type = fenvivik.GameModes.Edit.Records.ActionType.MoveGamefield;
    }
    /// <summary>
    /// Captures the first item's sprite velocity into Offset and each of that sprite's movement
    /// transformations into AddedObjects, recording their positions and times through
    /// StoreTransformation.
    /// </summary>
    internal override bool IsStorageEmpty()
    {
        if (!hasNewData)
            throw new fenvivik.GameModes.Edit.Records.Action.NotEnoughObjectsException(StringTable.Lookup(1402524154));

        if (initializeStorage)
            ClearStorage();

        TimelineItem first = (TimelineItem) changedObjects[0];
        Offset  = first.Sprite.Velocity;

        // The predicate is built once and cached in a static field; FindAll returns a new list, so
        // AddedObjects holds the matching transformations but not the sprite's own list.
        AddedObjects = first.Sprite.Transformations.FindAll(MovePredicateCache.MatchPredicate ?? (MovePredicateCache.MatchPredicate = new Predicate<Transformation>(MovePredicateCache.Instance.IsMatch)));
        AddedObjects.ForEach(new Action<Transformation>(StoreTransformation));

        return true;
    }
    [System.Runtime.CompilerServices.SpecialName]
    internal override bool HasBackupData()
    {
        // Any recorded object counts; no values are compared.
        return changedObjects.Count > 0;
    }

    internal override void ApplyState(fenvivik.GameModes.Edit.Records.State state)
    {
        // Base swap runs first, then the saved offset is swapped with the item's and the item
        // reselected, so the same call serves undo and redo.
        base.ApplyState(state);

        TimelineItem item = (TimelineItem) changedObjects[0];
        Vector2 offset = item.Sprite.Velocity;
        item.Sprite.Velocity = Offset;
        Offset = offset;
        SelectStoryboardObject(item);
    }

    [Serializable]
    private sealed partial class MovePredicateCache {
        /// <summary>
        /// Filled on the first capture with a delegate to Instance.IsMatch and reused afterwards.
        /// </summary>
        public static Predicate<Transformation> MatchPredicate;
        public static readonly MovePredicateCache Instance = new MovePredicateCache();
        public MovePredicateCache() {
        }
    }
}

/// <summary>
/// Base for actions that exchange colours and times of the transformations in AddedObjects with
/// values saved by index.
/// </summary>
internal abstract class ColorSwapAction : fenvivik.GameModes.Edit.Records.EventAction
{
    protected List<Microsoft.Xna.Framework.Graphics.Color> StartColors;
    protected List<Microsoft.Xna.Framework.Graphics.Color> EndColors;

    protected ColorSwapAction(fenvivik.GameModes.Edit.Records.EventRecord record, fenvivik.GameModes.Edit.Records.Modifier modifier) : base(record, modifier) {
    }

    internal override void ApplyState(fenvivik.GameModes.Edit.Records.State state)
    {
        int i = 0;
        // Each transformation's fields go by ref to ListHelper.Swap with the entry at the same
        // index, so StartColors, EndColors, startOffsets and endOffsets must follow AddedObjects
        // order and be at least as long.
        foreach (Transformation t in AddedObjects) {
            fenvivik.Helpers.ListHelper.Swap<Microsoft.Xna.Framework.Graphics.Color>(StartColors, i, ref t.StartColour);
            fenvivik.Helpers.ListHelper.Swap<Microsoft.Xna.Framework.Graphics.Color>(EndColors, i, ref t.EndColour);

            fenvivik.Helpers.ListHelper.Swap<int>(startOffsets, i, ref t.StartTime);
            fenvivik.Helpers.ListHelper.Swap<int>(endOffsets, i, ref t.EndTime);

            i++;
        }
    }
}

internal sealed partial class ChangeNewComboAction : HitObjectAction {

    /// <summary>
    /// One saved new-combo flag per changed hit object, in changedObjects order, exchanged with the
    /// live flags on each ApplyState.
    /// </summary>
    List<bool> newComboStates = new List<bool>();

    internal ChangeNewComboAction(fenvivik.GameModes.Edit.Records.HitObjectRecord record, fenvivik.GameModes.Edit.Records.Modifier modifier = fenvivik.GameModes.Edit.Records.Modifier.None) : base(record, modifier) {
        Type = fenvivik.GameModes.Edit.Records.ActionType.ChangeNewCombo;
    }
    internal override bool IsStorageEmpty()
    {
        if (!hasNewData)
            throw new fenvivik.GameModes.Edit.Records.Action.NotEnoughObjectsException(StringTable.Lookup(1402524154));

        if (initializeStorage)
            newComboStates = new List<bool>();

        // BackupNewCombo appends each object's flag, so its call order must match the foreach
        // order in HasBackupData and ApplyState.
        Mutate(new HitObjectAction.HitObjectHandler(BackupNewCombo));
        return true;
    }
    internal override void ReleaseStorage() {
        removeList.Add(newComboStates);

        base.ReleaseStorage();
    }
    [System.Runtime.CompilerServices.SpecialName]
    internal override bool HasBackupData()
    {
        int index = 0;
        foreach (HitObject2 point in changedObjects)
        {
            // True at the first object whose live flag differs from the snapshot.
            if (point.NewCombo != newComboStates[index])
                return true;

            index++;
        }

        return false;
    }
    internal override void ApplyState(fenvivik.GameModes.Edit.Records.State state)
    {
        int index = 0;
        foreach (HitObject2 point in changedObjects)
        {
            bool d = point.NewCombo;
            point.NewCombo = newComboStates[index];
            newComboStates[index] = d;
            index++;
        }

        // Combos are recomputed after every swap, then the mode layer refreshes only the objects
        // in changedObjects.
        ActiveManager.ComposeStore.UpdateCombos(false);
        ActiveManager.Editor.ModeLayer.RefreshObjects(changedObjects);
    }
}

internal sealed partial class MoveHitObjectAction : HitObjectAction {
    /// <summary>
    /// Reference position for the single-delta mode: the first movable object's BasePosition at
    /// capture, replaced by its current position on each ApplyState.
    /// </summary>
    private Vector2 position;
    /// <summary>
    /// Per-object positions for VariableChanges, one per non-spinner in changedObjects order.
    /// </summary>
    List<Vector2> positions = new List<Vector2>();

    internal MoveHitObjectAction(fenvivik.GameModes.Edit.Records.HitObjectRecord record, fenvivik.GameModes.Edit.Records.Modifier modifier) : base(record, modifier) {
        Type = fenvivik.GameModes.Edit.Records.ActionType.MoveGamefield;
    }
    internal override bool IsStorageEmpty()
    {
        if (!hasNewData)
            throw new fenvivik.GameModes.Edit.Records.Action.NotEnoughObjectsException(StringTable.Lookup(1402524154));

        // Without VariableChanges, ApplyState shifts all objects by one delta, so a single
        // reference position is kept instead of one per object.
        if (HasModifier(fenvivik.GameModes.Edit.Records.Modifier.VariableChanges))
        {
            if (initializeStorage)
                positions.Clear();

            Mutate(new HitObjectAction.HitObjectHandler(BackupPositions));
            return true;
        }
        else
        {
            HitObject2 first = changedObjects.Find(SelectionPredicateCache.FindSelectedObject ?? (SelectionPredicateCache.FindSelectedObject = new Predicate<object>(SelectionPredicateCache.Instance.IsSelected))) as HitObject2;

            // With no movable object there is nothing to measure the delta from, so the capture
            // returns false.
            if (first == null) return false;

            position = first.BasePosition;
        }

        return true;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal override bool HasBackupData()
    {
        if (HasModifier(fenvivik.GameModes.Edit.Records.Modifier.VariableChanges)) {
            int index = 0;
            foreach (HitObject2 point in changedObjects) {
                // Spinners have no slot in positions, so index advances only for other objects.
                if (!(point is RotationSpinner)) {
                    if (point.BasePosition != positions[index])
                        return true;
                    index++;
                }
            }
        }
        else
        {
            foreach (HitObject2 point in changedObjects) {
                // Each non-spinner is compared with the single saved reference position.
                if (!(point is RotationSpinner) && point.BasePosition != position)
                    return true;
            }
        }

        return false;
    }
    internal override void ApplyState(fenvivik.GameModes.Edit.Records.State state)
    {
        if (HasModifier(fenvivik.GameModes.Edit.Records.Modifier.VariableChanges))
        {
            int index = 0;
            foreach (HitObject2 point in changedObjects)
            {
                if (!(point is RotationSpinner))
                {
                    Vector2 d = point.BasePosition;
                     point.SetPosition(positions[index], false);
                    positions[index] = d;
                    index++;
                }
            }

            // UpdatePositions runs only when at least one non-spinner was moved.
            if (index > 0)
                ActiveManager.ComposeStore.UpdatePositions();
        }
        else
        {
            HitObject2 first = changedObjects.Find(SelectionPredicateCache.FindReferenceObject ?? (SelectionPredicateCache.FindReferenceObject = new Predicate<object>(SelectionPredicateCache.Instance.IsReference))) as HitObject2;

            // Throws a plain Exception when changedObjects holds no non-spinner hit object.
            if (first == null)
                throw new Exception();

            Vector2 d = first.BasePosition;

            // Example: saved (100,100) and reference now at (130,90) give delta (30,-10); every
            // object moves by (-30,+10) and position becomes (130,90), so the next call moves them
            // back.
            float delta_x = d.X - position.X;
            float delta_y = d.Y - position.Y;

            position = d;

            // The shift applies to every object in changedObjects, spinners included.
            foreach (HitObject2 point in changedObjects)
                point.SetPosition(new Vector2(point.BasePosition.X - delta_x, point.BasePosition.Y - delta_y), false);

            ActiveManager.ComposeStore.UpdatePositions();
        }
    }

    [Serializable]
    private sealed partial class SelectionPredicateCache {
        /// <summary>
        /// Both hold delegates to Instance methods, created on first use and then reused.
        /// </summary>
        public static Predicate<object> FindSelectedObject;
        public static Predicate<object> FindReferenceObject;
        public static readonly SelectionPredicateCache Instance = new SelectionPredicateCache();
        public SelectionPredicateCache() {
        }
    }
}

internal sealed partial class ChangeKiaiAction {
    private void BackupKiai(TimingPoint point) {
        // Appends in call order; kiaiStates must already exist when Mutate calls this.
        kiaiStates.Add(point.IsKiai());
    }
}

internal sealed partial class ChangeNewComboAction {
    private void BackupNewCombo(HitObject2 h) {
        newComboStates.Add(h.NewCombo);
    }
}

internal sealed partial class MoveHitObjectAction {
    private void BackupPositions(HitObject2 h) {
        // Spinners take no slot, matching HasBackupData and ApplyState.
        if (!(h is RotationSpinner))
            positions.Add(h.BasePosition);
    }

    private sealed partial class SelectionPredicateCache {
        // Every moved object shifts by the same offset, so any movable one can be the reference.
        internal bool IsSelected(object o) {
            return o is HitObject2 && !(o is RotationSpinner);
        }

        /// <summary>
        /// Delegates to IsSelected, so capture and apply pick the same first object from
        /// changedObjects.
        /// </summary>
        internal bool IsReference(object o) {
            return IsSelected(o);
        }
    }
}

internal sealed partial class MoveGamefieldAction2 {
    private void ClearStorage() {
        StartPoints = new List<Vector2>();
        EndPoints = new List<Vector2>();
        Initialize();
    }

    /// <summary>
    /// Four parallel appends keep StartPoints, EndPoints, startOffsets and endOffsets the same
    /// length, one entry per matched transformation.
    /// </summary>
    private void StoreTransformation(Transformation t) {
        StartPoints.Add(t.StartPosition);
        EndPoints.Add(t.EndPosition);
        startOffsets.Add(t.StartTime);
        endOffsets.Add(t.EndTime);
    }

    private sealed partial class MovePredicateCache {
        internal bool IsMatch(Transformation t) {
            // Bitwise test: a transformation matches if any of the three movement flags is set,
            // for example MovementX alone or alongside other flags.
            return (t.Type & (TransformType.Movement | TransformType.MovementX | TransformType.MovementY)) != 0;
        }
    }
}
