/// <summary>
/// A holder for draw work built up before a frame; its creators keep it for later use.
/// </summary>
internal sealed class DrawQueue
{
}
