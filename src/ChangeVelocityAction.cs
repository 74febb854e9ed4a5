using fenvivik.GameModes.Edit.Records;

/// <summary>
/// An inherited point keeps its slider velocity in its beat length, so the velocity change swaps
/// the same value as a beat length change.
/// </summary>
internal sealed class ChangeVelocityAction : ChangeBeatLengthAction
{
    internal ChangeVelocityAction(TimingRecord record, Modifier modifier) : base(record, modifier)
    {
        Type = ActionType.ChangeVelocity;
    }
}
