/*
 * Handles timing-point edits. TimingRecord registers under ChangeType.Timing and maps each
 * supported action type to a new action object. TimingAction is the base for actions on that
 * record and adds Mutate, which runs one callback over the stored timing points.
 */
using System;

namespace fenvivik.GameModes.Edit.Records
{
    public abstract class TimingAction : Action
    {
        internal TimingAction(TimingRecord record, Modifier modifier) : base(record, modifier)
        {
        }

        internal delegate void ChangedObjectHandler(TimingPoint storageTimingPoint);

        internal void Mutate(ChangedObjectHandler changeTimingPointData)
        {
            // Starts at storageIndex, so entries before it are skipped. Each entry is cast to
            // TimingPoint, so any other kind of entry in changedObjects throws
            // InvalidCastException.
            for (int i = storageIndex; i < changedObjects.Count; i++)
            {
                var item = (TimingPoint)changedObjects[i];
                // The callback changes the stored object itself; nothing is copied or returned.
                changeTimingPointData(item);
            }
        }
    }

    public class TimingRecord : ChangeRecord
    {
        public TimingRecord(ChangeManager manager)
        {
            InitializeRecord(ChangeType.Timing, manager);
        }

        internal override Action CreateAction(ActionType type, Modifier modifier)
        {
            switch (type)
            {
                case ActionType.MoveTimeline: return new MoveTimelineAction(this, modifier);
                case ActionType.Add: return new AddTimingAction(this, modifier);
                case ActionType.Remove: return new RemoveTimingPointAction(this, modifier);
                case ActionType.ChangeBeatLength: return new ChangeBeatLengthAction(this, modifier);
                case ActionType.ChangeVelocity: return new ChangeVelocityAction(this, modifier);
                case ActionType.ChangeTickRate: return new TickRateChangeAction(this, modifier);
                case ActionType.ChangeSignature: return new SignatureChangeAction(this, modifier);
                case ActionType.ChangeSoundSample: return new SoundSampleTimingAction(this, modifier);
                case ActionType.ChangeCustom: return new ChangeCustomAction(this, modifier);
                case ActionType.ChangeKiai: return new ChangeKiaiAction(this, modifier);
                case ActionType.ChangeVolume: return new ChangeVolumeAction(this, modifier);
                case ActionType.ChangeEffect: return new MoveGamefieldAction(this, modifier);
            }
            // Any action type without a case, such as Rotate or Flip, throws
            // NotImplementedException.
            throw new NotImplementedException();
        }
    }
}
