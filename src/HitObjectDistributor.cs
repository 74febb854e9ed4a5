/// <summary>
/// AiComposeRuleset subclass that adds no state or behaviour of its own.
/// </summary>
internal sealed class HitObjectDistributor : AiComposeRuleset
{
    public HitObjectDistributor()
    {
    }
}
