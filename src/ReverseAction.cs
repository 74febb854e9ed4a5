/// <summary>
/// Stores nothing for reversing hit objects. IsStorageEmpty just returns true, HasBackupData is
/// true only when some objects changed, and ApplyState runs the editor layer's ReverseSelection
/// again through RunOnRecorded.
/// </summary>
internal sealed class ReverseAction : HitObjectAction
{
    internal ReverseAction(fenvivik.GameModes.Edit.Records.HitObjectRecord record, fenvivik.GameModes.Edit.Records.Modifier modifier = fenvivik.GameModes.Edit.Records.Modifier.None) : base(record, modifier)
    {
        this.Type = fenvivik.GameModes.Edit.Records.ActionType.Reverse;
    }

    internal override bool IsStorageEmpty()
    {
        return true;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal override bool HasBackupData()
    {
        return this.changedObjects.Count > 0;
    }

    internal override void ApplyState(fenvivik.GameModes.Edit.Records.State state)
    {
        this.RunOnRecorded(new fenvivik_common.Helpers.VoidDelegate(ActiveManager.Editor.ModeLayer.ReverseSelection));
    }
}
