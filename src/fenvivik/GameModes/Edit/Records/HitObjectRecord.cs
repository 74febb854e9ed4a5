/*
 * Records hit-object edits for the editor's change manager. The constructor registers the record
 * under the hit-object change type. CreateAction builds a new action object for each supported
 * action type, and ApplyPointChange feeds a slider control point into whatever action is current.
 * ObjectBatch and SoundTypeBatch wrap one or many items in a list. ObjectPoint pairs a slider with
 * a control-point index and keeps two indexes, the one it was first given and the one the slider
 * has now, so a point can later be checked against the slider's current points.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using fenvivik.GameplayElements.HitObjects;

namespace fenvivik.GameModes.Edit.Records
{
    public partial class HitObjectRecord : ChangeRecord
    {
        public HitObjectRecord(ChangeManager manager)
        {
            // Binds this record to the manager with ChangeType.HitObject as its kind.
            InitializeRecord(ChangeType.HitObject, manager);
        }

        internal override Action CreateAction(ActionType type, Modifier modifier)
        {
            // Every call builds a fresh action around this record and the given modifier; nothing
            // is cached between calls.
            switch (type)
            {
                case ActionType.MoveGamefield: return new MoveHitObjectAction(this, modifier);
                case ActionType.MoveTimeline: return new MoveTimelineAction3(this, modifier);
                case ActionType.Add: return new AddHitObjectAction(this, modifier);
                case ActionType.Remove: return new RemoveHitObjectsAction(this, modifier);
                case ActionType.MovePoint: return new MovePointAction(this, modifier);
                case ActionType.AddPoint: return new AddPointAction(this, modifier);
                case ActionType.RemovePoint: return new RemovePointAction(this, modifier);
                case ActionType.SliderBatch: return new SliderBatchAction(this, modifier);
                case ActionType.ChangeRepeat: return new ChangeRepeatAction(this, modifier);
                case ActionType.ChangeLength: return new ChangeObjectLengthAction(this, modifier);
                case ActionType.ChangeNewCombo: return new ChangeNewComboAction(this, modifier);
                case ActionType.ChangeComboColour: return new ChangeComboColourAction(this, modifier);
                case ActionType.ChangeSoundAddition: return new ChangeSoundAdditionAction(this, modifier);
                case ActionType.ChangeSampleData: return new SampleDataChangeAction(this, modifier);
                case ActionType.ChangeSoundSample: return new SampleChangeAction(this, modifier);
                case ActionType.Flip: return new FlipAction2(this, modifier);
                case ActionType.Rotate: return new RotateHitObjectAction(this, modifier);
                case ActionType.Scale: return new ScaleHitObjectAction(this, modifier);
                case ActionType.Reverse: return new ReverseAction(this, modifier);
            }
            // Action types with no case here, such as ChangeBeatLength or ChangeKiai, which the
            // timing record handles, throw NotImplementedException rather than returning null.
            throw new NotImplementedException();
        }

        internal void ApplyPointChange(ObjectPoint point, bool add)
        {
            // With no action in progress the point change is dropped without notice, so an action
            // must be open before points are added or removed.
            if (currentAction == null)
                return;

            // Adding a point goes through ReplaceAndBackupObject and removing through
            // StoreAndBackupObject, both with Modifier.None.
            if (add)
                currentAction.ReplaceAndBackupObject(point, Modifier.None);
            else
                currentAction.StoreAndBackupObject(point, Modifier.None);

            // Once the current action is active, its type is taken out of PendingActions.
            if (currentAction.IsActive)
                PendingActions.Remove(currentAction.Type);
        }

        /// <summary>
        /// Holds hit objects in insertion order; the list constructor also accepts an empty list.
        /// </summary>
        internal sealed class ObjectBatch
        {
            internal List<HitObjectItem> objects = new List<HitObjectItem>();

            internal ObjectBatch(HitObjectItem hitObject)
            {
                objects.Add(hitObject);
            }

            internal ObjectBatch(List<HitObjectItem> hitObjects)
            {
                objects.AddRange(hitObjects);
            }

            internal HitObjectItem ItemAt(int index)
            {
                // Only the upper bound is checked: index 3 on a two-item batch gives
                // HitObjectItem.None instead of throwing.
                return index < objects.Count ? objects[index] : HitObjectItem.None;
            }
        }

        internal sealed partial class ObjectPoint : IEquatable<ObjectPoint>
        {
            private readonly SliderObject slidable;
            /// <summary>
            /// Written only while TotalPoints is still zero. Both constructors assign ShiftedIndex
            /// before TotalPoints, so this field keeps the index the point was created with.
            /// </summary>
            private int UnshiftedIndex;
            private int _shiftedIndex;
            internal Vector2 position;
            private bool isEndpoint;

            /// <summary>
            /// Initializes a pair (slidable, point index), where the point is extracted from the slidable.
            /// </summary>
            internal ObjectPoint(SliderObject slidable, int index)
            {
                this.slidable = slidable;
                // Must run before TotalPoints is set so that the setter also copies the index into
                // UnshiftedIndex.
                ShiftedIndex = index;

                // TotalPoints is still zero here, so the check uses the slider's live count. On an
                // invalid index the point keeps a zero position, zero TotalPoints and IsEndpoint
                // false.
                if (!ValidIndex(false))
                    return;

                var points = slidable.ControlPoints;
                TotalPoints = points.Count;

                position = points[index];

                // A point equal to a neighbour on either side is a doubled point. For points
                // (0,0),(5,5),(5,5), indexes 1 and 2 are endpoints and index 0 is not.
                IsEndpoint = index > 0 && points[index - 1] == position ||
                    index + 1 < points.Count && points[index + 1] == position;
            }

            /// <summary>
            /// Initializes a pair (slidable, point index, and point) using the preferred point instead of extracting the point from the slidable.
            /// </summary>
            internal ObjectPoint(SliderObject slidable, int index, Vector2 point)
            {
                this.slidable = slidable;
                ShiftedIndex = index;
                // No index check is made here, position comes from the argument, and IsEndpoint
                // stays false whatever the neighbours are.
                TotalPoints = slidable.ControlPoints.Count;
                position = point;
            }

            public bool Equals(ObjectPoint other)
            {
                if (other == null) return false;

                // Two points are equal when they refer to the same slider instance and the same
                // current index; position and endpoint state are ignored.
                return ReferenceEquals(Slidable, other.Slidable) && ShiftedIndex == other.ShiftedIndex;
            }

            public override bool Equals(object obj) => Equals(obj as ObjectPoint);

            /// <summary>
            /// Uses the same two parts as Equals, so equal points hash alike; a null slider counts
            /// as 0.
            /// </summary>
            public override int GetHashCode() => (slidable == null ? 0 : slidable.GetHashCode()) ^ _shiftedIndex;

            internal SliderObject Slidable => slidable;

            /// <summary>
            /// The point count at construction. It stays 0 when the first constructor rejects the
            /// index, and ValidIndex then falls back to the live count.
            /// </summary>
            internal int TotalPoints;

            internal bool IsEndpoint
            {
                get { return isEndpoint; }
                set { isEndpoint = value; }
            }

            /// <summary>
            /// The point's index as the slider has it now; the index first given is kept apart.
            /// </summary>
            internal int ShiftedIndex
            {
                get { return _shiftedIndex; }
                set
                {
                    // Only the constructor's first assignment reaches UnshiftedIndex, because
                    // TotalPoints is set right after it and is non-zero for any slider that has
                    // points.
                    if (slidable != null && TotalPoints == 0) UnshiftedIndex = value;
                    _shiftedIndex = value;
                }
            }

            /// <summary>
            /// With current set the index is checked against the slider's points now, otherwise
            /// against the count the point was made with.
            /// </summary>
            internal bool ValidIndex(bool current)
            {
                if (slidable == null || slidable.ControlPoints == null || _shiftedIndex < 0) return false;
                // Example: a point made when the slider had 4 points, index 3, slider now has 3
                // points. ValidIndex(false) is true (3 < 4), but ValidIndex(true) is false (3 < 3
                // fails).
                return _shiftedIndex < (current || TotalPoints == 0 ? slidable.ControlPoints.Count : TotalPoints);
            }

            /// <summary>
            /// Strict mode also requires the index to be unchanged since construction, so a shifted
            /// point is rejected even while it is still in range.
            /// </summary>
            internal bool CheckIsPointView(bool strict) => ValidIndex(true) && (!strict || UnshiftedIndex == _shiftedIndex);

            internal SliderObject GetHitObjectSlider() => slidable;

            internal int GetPointIndex() => _shiftedIndex;

            /// <summary>
            /// A doubled point (a segment end) moves together with its twin.
            /// </summary>
            internal bool IsReverseLinked() => isEndpoint;
        }

        /// <summary>
        /// The same one-or-many list wrapping as ObjectBatch, here for sound types.
        /// </summary>
        internal sealed class SoundTypeBatch
        {
            internal List<HitObjectSoundType> soundTypes = new List<HitObjectSoundType>();

            internal SoundTypeBatch(HitObjectSoundType soundType)
            {
                soundTypes.Add(soundType);
            }

            internal SoundTypeBatch(List<HitObjectSoundType> SoundData)
            {
                soundTypes.AddRange(SoundData);
            }

            /// <summary>
            /// Being a class, one holder can be shared, and a change made through one reference is
            /// seen through all of them.
            /// </summary>
            internal sealed class SoundTypeHolder
            {
                public HitObjectSoundType soundType;
            }
        }
    }
}
