using fenvivik.Input.Handlers;
using System.Collections.Generic;

/// <summary>
/// Single-instance handler that keeps a list of raw keyboard devices.
/// </summary>
internal sealed class RawKeyboardHandler : SingleInstanceBase
{
    private List<RawKeyboard> keyboards = new List<RawKeyboard>();

    public RawKeyboardHandler()
    {
    }
}
