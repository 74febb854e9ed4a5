using fenvivik.GameplayElements;
using fenvivik.GameModes.Edit.AiMod;

internal sealed partial class DesignAiModRuleset : AiModRuleset
{
    /// <summary>
    /// Marks this ruleset as the design category.
    /// </summary>
    public override AiModType Type
    {
        get { return AiModType.Design; }
    }

    /// <summary>
    /// The hit object manager is ignored; design rules do not need it.
    /// </summary>
    protected override void RunAllRules(HitObjectManagerBase hitObjectManager)
    {
        RunDesignRules();
    }
}
