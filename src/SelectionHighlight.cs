/// <summary>
/// A sprite that an InputListener clicks when its event arrives while the pointer is over it.
/// </summary>
internal sealed class SelectionHighlight
{
    internal readonly Sprite Sprite;

    internal SelectionHighlight(Sprite sprite)
    {
        Sprite = sprite;
    }
}
