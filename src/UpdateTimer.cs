using fenvivik;

internal sealed partial class UpdateTimer
{
    private int lastCount;
    private int elapsed;

    public UpdateTimer()
    {
        // Headless runs register nothing. Play and import modes get per-frame updates but no
        // one-second tick.
        if (GameBase.IsHeadless)
            return;

        GameBase.AddUpdateHandler(Update);

        FenvivikModes mode = GameBase.Mode;
        if (mode == FenvivikModes.Play || mode == FenvivikModes.BeatmapImport)
            return;

        GameBase.Scheduler.AddDelayed(Tick, 1000, true);
    }

    /// <summary>
    /// Counts frames; Tick keeps the count of the last second in lastCount.
    /// </summary>
    private void Update()
    {
        elapsed++;
    }

    private void Tick()
    {
        lastCount = elapsed;
        elapsed = 0;
    }
}
