/*
 * An AiMod ruleset of type Timing that checks a beatmap's timing points and hit objects against
 * its first uninherited timing point, reporting errors and warnings at their times.
 */
using fenvivik.GameModes.Edit.AiMod;
using fenvivik.GameplayElements;

internal partial class TimingAiMod : AiModRuleset
{
    protected HitObjectManagerBase hitObjects;

    public TimingAiMod()
    {
    }

    #region Ruleset Description
    public override AiModType Type
    {
        get { return AiModType.Timing; }
    }

    protected override void RunAllRules(HitObjectManagerBase hitObjectManager)
    {
        // Stored first because CheckTiming reads the hit objects through this field.
        this.hitObjects = hitObjectManager;

        CheckTiming();
    }

    #endregion
}

internal partial class TimingAiMod
{
    /// <summary>
    /// Objects need an uninherited timing point at or before them, and beat lengths must be positive.
    /// </summary>
    protected void CheckTiming()
    {
        fenvivik.GameplayElements.Beatmaps.Beatmap beatmap = GetBeatmap();
        if (beatmap == null)
            return;
        // The first uninherited point in list order is the reference for every check below.
        TimingPoint first = beatmap.timingPoints.Find(t => t.IsTimingChange());
        if (first == null)
        {
            // Reported at time -1 as it belongs to no moment; the other checks are skipped since
            // they need a reference point.
            Report(-1, Severity.Error, @"The beatmap has no uninherited timing point.");
            return;
        }
        foreach (TimingPoint t in beatmap.timingPoints)
        {
            // A point can fail only one of these: uninherited points are checked for beat length,
            // inherited ones for coming before the first.
            if (t.IsTimingChange() && t.beatLength <= 0)
                Report((int)t.time, Severity.Error, @"Uninherited timing point has no valid beat length.");
            else if (!t.IsTimingChange() && t.time < first.time)
                Report((int)t.time, Severity.Warning, @"Inherited timing point comes before the first uninherited one.");
        }
        foreach (fenvivik.GameplayElements.HitObjects.HitObjectBase h in hitObjects.GetHitObjects())
        {
            // With the first uninherited point at 1000, an object at 800 is reported at 800.
            if (h.StartTime < first.time)
                Report(h.StartTime, Severity.Error, @"Object comes before the first uninherited timing point.");
        }
    }
}
