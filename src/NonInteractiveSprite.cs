/// <summary>
/// A MetaAiRuleset whose constructor clears isActive, so instances start inactive.
/// </summary>
internal sealed class NonInteractiveSprite : MetaAiRuleset
{
    public NonInteractiveSprite()
    {
        isActive = false;
    }
}
