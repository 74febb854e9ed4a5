/*
 * Turns input on an overlay into a click on the selection highlight the pointer is over. It
 * registers its handler at high priority when built and unregisters it once on Dispose. OnInput
 * returns true only when it clicks an entry, so otherwise the event passes on.
 */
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
        InputState.RegisterHandler(GameState.Overlay, new InputHandlerDelegate(OnInput), MatrixElement.High, InputMode.Default);
    }

    public void Dispose()
    {
        Release();
    }

    /// <summary>
    /// Clicks the first hovered entry and takes the event; isActive keeps a click that raises
    /// another event from coming back in.
    /// </summary>
    private bool OnInput(object sender, EventArgs e)
    {
        if (isActive || isDisposed)
            return false;
        // Find returns the first hovered entry in list order, so where entries overlap, the
        // earlier one wins.
        SelectionHighlight hit = handlers.Find(h => h.Sprite.IsHovered());
        if (hit == null)
            return false;
        isActive = true;
        try
        {
            hit.Sprite.Click();
            onChanged?.Invoke(this, e);
        }
        finally
        {
            isActive = false;
        }
        return true;
    }

    private void Release()
    {
        if (isDisposed)
            return;
        isDisposed = true;
        // A new delegate for the same method and instance compares equal, so it matches the one
        // registered in the constructor.
        InputState.UnregisterHandler(new InputHandlerDelegate(OnInput));
    }
}
