using fenvivik.GameModes.Edit.AiMod;
using fenvivik.GameplayElements;

internal partial class TimingAiMod : AiModRuleset
{
    protected HitObjectManagerBase hitObjects;

    public TimingAiMod()
    {
    }

    #region Ruleset Description
    /// <summary>
    /// This ruleset only checks timing.
    /// </summary>
    public override AiModType Type
    {
        get { return AiModType.Timing; }
    }

    protected override void RunAllRules(HitObjectManagerBase hitObjectManager)
    {
        // Stored before CheckTiming runs so the checks can read it.
        this.hitObjects = hitObjectManager;

        CheckTiming();
    }

    #endregion
}
