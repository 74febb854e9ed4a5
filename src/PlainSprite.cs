/// <summary>
/// An AiComposeRuleset that adds no members of its own.
/// </summary>
internal sealed class PlainSprite : AiComposeRuleset
{
}
