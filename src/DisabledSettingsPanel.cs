/// <summary>
/// Ruleset whose constructor marks it inactive by clearing isActive.
/// </summary>
internal sealed class DisabledSettingsPanel : MetaAiRuleset
{
    public DisabledSettingsPanel()
    {
        isActive = false;
    }
}
