/// <summary>
/// Font a TextSprite renders with.
/// </summary>
internal enum FontFace
{
    Default,
    Bold,
    HUD
}
