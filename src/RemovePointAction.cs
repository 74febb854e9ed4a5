using fenvivik.GameModes.Edit.Records;

/// <summary>
/// Slider control points removed by the editor: undo inserts them again, redo removes them.
/// </summary>
internal sealed class RemovePointAction : AddPointAction
{
    internal RemovePointAction(HitObjectRecord record, Modifier modifier = Modifier.None) : base(record, modifier)
    {
        Type = ActionType.RemovePoint;
    }

    internal override void ApplyState(State state)
    {
        if (state == State.Undo)
            InsertPoints();
        else
            RemovePoints();
    }
}
