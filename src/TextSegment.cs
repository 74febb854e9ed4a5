/// <summary>
/// A piece of text with an index and a link flag.
/// </summary>
internal sealed class TextSegment
{
    internal string Text;
    internal int Index;
    internal bool IsLink;

    public TextSegment()
    {
    }
}
