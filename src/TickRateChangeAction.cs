/*
 * Undo/redo action for the slider tick rate. IsStorageEmpty snapshots the beatmap's current rate.
 * ApplyState swaps the stored rate with the live one no matter which state is passed, so
 * successive calls alternate between the two rates, and then reapplies hit object adjustments.
 */
using fenvivik.GameModes.Edit.Records;

internal sealed class TickRateChangeAction : TimingAction
{
    private double TickRate;

    internal TickRateChangeAction(TimingRecord record, Modifier modifier) : base(record, modifier)
    {
        Type = ActionType.ChangeTickRate;
    }

    protected override bool usesActiveStorage => false;

    internal override bool IsStorageEmpty()
    {
        // Backup is reported only while the live rate differs from this snapshot.
        TickRate = BeatmapManager.GetCurrent().DifficultySliderTickRate;
        return true;
    }

    internal override void ReleaseStorage()
    {
        // After release the stored rate is 0, so backup reads true unless the live rate is also 0.
        TickRate = 0;

        base.ReleaseStorage();
    }

    internal override bool HasBackupData() => backupDataPresent;
    private bool backupDataPresent
    {
        get { return TickRate != BeatmapManager.GetCurrent().DifficultySliderTickRate; }
    }

    internal override void ApplyState(State newState)
    {
        // For example, stored 1 and live 2 become live 1 and stored 2.
        double swap = BeatmapManager.GetCurrent().DifficultySliderTickRate;
        BeatmapManager.GetCurrent().DifficultySliderTickRate = TickRate;
        TickRate = swap;

        //apply it to hitobjects
        ActiveManager.Editor.ApplyModsToRateAdjust(false, true);
    }
}
