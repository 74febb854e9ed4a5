/// <summary>
/// An AI compose ruleset adding nothing to its base class.
/// </summary>
internal sealed class PlaceholderRuleset : AiComposeRuleset
{
}
