/// <summary>
/// The editor's cursor layer, drawn above the playfield.
/// </summary>
internal sealed class yb
{
    internal SpriteManager2 Layer = new SpriteManager2(true);

    internal void hxh()
    {
        Layer.Draw();
    }
}
