/// <summary>
/// The editor's cursor layer, drawn above the playfield.
/// </summary>
internal sealed class EditorCursor
{
    internal SpriteManager2 Layer = new SpriteManager2(true);

    internal void Draw()
    {
        Layer.Draw();
    }
}
