/// <summary>
/// A MetaAiRuleset that starts with isActive false.
/// </summary>
internal sealed class DisabledPanel : MetaAiRuleset
{
    public DisabledPanel()
    {
        isActive = false;
    }
}
