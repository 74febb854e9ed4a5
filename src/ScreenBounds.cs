/// <summary>
/// Four integer edges of a rectangle (left, top, right and bottom), set together by the
/// constructor.
/// </summary>
internal struct ScreenBounds
{
    public int Left;
    public int Top;
    public int Right;
    public int Bottom;

    public ScreenBounds(int left, int top, int right, int bottom)
    {
        Left = left;
        Top = top;
        Right = right;
        Bottom = bottom;
    }
}
