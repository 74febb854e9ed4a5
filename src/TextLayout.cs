/// <summary>
/// Line layout of a TextSprite's text.
/// </summary>
internal sealed class TextLayout
{
}
