/*
 * Checks that the files a beatmap names exist in its folder: RunAllRules ignores the hit object
 * manager it receives and runs the design rules, which report through the base class's Report with
 * a first argument of -1.
 */
using fenvivik.GameplayElements;
using fenvivik.GameModes.Edit.AiMod;

internal sealed partial class DesignAiModRuleset : AiModRuleset
{
    public override AiModType Type
    {
        get { return AiModType.Design; }
    }

    protected override void RunAllRules(HitObjectManagerBase hitObjectManager)
    {
        RunDesignRules();
    }
}

internal sealed partial class DesignAiModRuleset
{
    /// <summary>
    /// The audio and background files the beatmap names must be in its folder.
    /// </summary>
    private void RunDesignRules()
    {
        fenvivik.GameplayElements.Beatmaps.Beatmap beatmap = GetBeatmap();
        // With no beatmap there is nothing to check and nothing is reported.
        if (beatmap == null)
            return;
        if (!beatmap.FileExists2(beatmap.audioPath))
            Report(-1, Severity.Error, @"The audio file is missing.");
        if (string.IsNullOrEmpty(beatmap.backgroundFile))
            Report(-1, Severity.Warning, @"The beatmap has no background image.");
        else if (!beatmap.FileExists2(beatmap.backgroundFile))
            Report(-1, Severity.Error, @"The background image file is missing.");
    }
}
