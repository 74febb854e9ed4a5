using System;
using System.Collections.Generic;
using fenvivik.Input;

internal sealed partial class InputListener : IDisposable
{
    internal List<SelectionHighlight> handlers;
    private SpriteManager2 spriteManager;
    private bool isActive;
    private bool isDisposed;
    private EventHandler onChanged;

    internal InputListener(SpriteManager2 spriteManager)
        : this(spriteManager, new List<SelectionHighlight>())
    {
    }

    internal InputListener(SpriteManager2 spriteManager, List<SelectionHighlight> handlers)
    {
        this.handlers = handlers;
        this.spriteManager = spriteManager;
        isActive = false;
        // Input is bound at construction, so a listener gets input as soon as it is created.
        // Dispose releases that binding through Release.
        InputState.Bind(GameState.Overlay, new InputHandlerDelegate(OnInput), MatrixElement.High, InputMode.Default);
    }

    public void Dispose()
    {
        Release();
    }
}
