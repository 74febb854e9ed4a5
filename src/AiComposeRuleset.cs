/*
 * Checks a beatmap's hit objects for placement and timing problems and reports each finding with a
 * time and a severity. RunAllRules stores the manager and the current difficulty, then runs
 * RunPosition and RunCommon in that order over the same object list. RunPosition walks the objects
 * in order, keeping the previous and next one in fields, and flags objects outside the 512x384
 * field or almost stacked on the one before. RunCommon flags an empty map, objects that overlap in
 * time and spinners without length.
 */
using fenvivik.GameModes.Edit.AiMod;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using fenvivik.GameplayElements;
using fenvivik.GameplayElements.HitObjects;

internal partial class AiComposeRuleset : AiModRuleset
{
    public bool Enabled;
    public BeatmapDifficulty Difficulty;
    protected HitObjectManagerBase HitObjectManager;
    protected HitObjectBase PreviousHitObject;
    protected HitObjectBase NextHitObject;
    protected float spacing;
    private float spacingScale = 1f;
    /// <summary>
    /// A tenth of this, 4, is the upper limit of the almost-stacked distance.
    /// </summary>
    private float maxDistance = 40f;

    public AiComposeRuleset()
    {
    }

    public override AiModType Type => AiModType.Compose;

    protected override void RunAllRules(HitObjectManagerBase h)
    {
        HitObjectManager = h;
        Difficulty = BeatmapManager.GetCurrent().GetDifficultyLabel();
        RunPosition();
        RunCommon();
    }
}

internal partial class AiComposeRuleset
{
    /// <summary>
    /// Objects must lie inside the 512x384 playfield.
    /// </summary>
    protected void RunPosition()
    {
        List<HitObjectBase> objects = HitObjectManager.GetHitObjects();
        for (int i = 0; i < objects.Count; i++)
        {
            HitObjectBase h = objects[i];
            PreviousHitObject = i > 0 ? objects[i - 1] : null;
            NextHitObject = i + 1 < objects.Count ? objects[i + 1] : null;
            // Bounds are inclusive, so an X of 512 or a Y of 384 passes and 512.5 fails; the start
            // and end positions are both tested.
            if (h.Position.X < 0 || h.Position.X > 512 || h.Position.Y < 0 || h.Position.Y > 384 || h.EndPosition.X < 0 || h.EndPosition.X > 512 || h.EndPosition.Y < 0 || h.EndPosition.Y > 384)
                Report(h.StartTime, Severity.Error, @"Object is outside the playfield.");
            if (PreviousHitObject == null)
                continue;
            // Measured from where the previous object ends to where this one starts. For example,
            // 3 units is above 0 and below 4, so it warns when the gap is under 1000 ms; 0 is an
            // exact stack and passes.
            spacing = Vector2.Distance(PreviousHitObject.EndPosition, h.Position) * spacingScale;
            // Close enough to read as a stack but not on it.
            if (spacing > 0 && spacing < maxDistance / 10 && h.StartTime - PreviousHitObject.EndTime < 1000)
                Report(h.StartTime, Severity.Warning, @"Object is almost, but not exactly, stacked on the previous one.");
        }
    }

    /// <summary>
    /// There must be objects, none may start before the previous one ends, and spinners need length.
    /// </summary>
    protected void RunCommon()
    {
        List<HitObjectBase> objects = HitObjectManager.GetHitObjects();
        if (objects.Count == 0)
        {
            Report(-1, Severity.Error, @"The beatmap has no hit objects.");
            return;
        }
        for (int i = 0; i < objects.Count; i++)
        {
            HitObjectBase h = objects[i];
            if (i > 0 && h.StartTime < objects[i - 1].EndTime)
                Report(h.StartTime, Severity.Error, @"Object starts before the previous object ends.");
            if (h.IsType(HitObjectType.Spinner) && h.EndTime - h.StartTime <= 0)
                Report(h.StartTime, Severity.Error, @"Spinner has no length.");
        }
    }
}
