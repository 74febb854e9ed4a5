using System.Collections.Generic;
using fenvivik.GameModes.Edit.AiMod;

internal sealed partial class AiReportStore
{
    internal Dictionary<AiModType, List<AiReport>> reportsByType = new Dictionary<AiModType, List<AiReport>>();
    internal List<AiModRuleset> rulesets = new List<AiModRuleset>();
    private RulesetLoader rulesetLoader = new RulesetLoader();

    /// <summary>
    /// Rulesets are loaded as soon as the store is built.
    /// </summary>
    internal AiReportStore()
    {
        LoadRulesets();
    }
}
