/*
 * An editor action that flips the recorded hit objects through the mode layer of the active
 * editor, horizontally when the Horizontal modifier is set and vertically otherwise.
 */
using fenvivik.GameModes.Edit.Records;
using fenvivik_common.Helpers;
using System.Runtime.CompilerServices;
using System;
using fenvivik.GameModes.Edit;
internal sealed class FlipAction2 : HitObjectAction
{
    [SpecialName]
    internal override bool HasBackupData()
    {
        return true;
    }
    internal FlipAction2(HitObjectRecord record, Modifier modifier = Modifier.None) : base(record, modifier)
    {
        Type = ActionType.Flip;
    }
    /// <summary>
    /// The state argument plays no part; only the modifier picks the direction.
    /// </summary>
    internal override void ApplyState(State state)
    {
        EditorMode2 editor = ActiveManager.Editor;
        // Horizontal wins when both flags are set.
        if (HasModifier(Modifier.Horizontal))
        {
            RunOnRecorded(editor.ModeLayer.FlipHorizontal);
            return;
        }
        RunOnRecorded(editor.ModeLayer.FlipVertical);
    }
    internal override bool IsStorageEmpty()
    {
        if (!HasModifier(Modifier.Horizontal) && !HasModifier(Modifier.Vertical))
        {
            throw new NotImplementedException();
        }
        return true;
    }
}
