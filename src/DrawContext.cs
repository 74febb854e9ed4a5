/// <summary>
/// State kept by a sprite manager between draws.
/// </summary>
internal sealed class DrawContext
{
}
