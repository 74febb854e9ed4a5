/*
 * Stores input handlers for one source element: whether it blocks input (true unless told
 * otherwise) and a list of entries, each pairing a game state with its callbacks. It holds data
 * only and calls nothing.
 */
using System.Collections.Generic;
using fenvivik.Input;

internal sealed class InputHandlerRegistry
{
    internal MatrixElement Source;
    internal bool IsBlocking;
    internal List<HandlerEntry> Handlers = new List<HandlerEntry>();

    internal InputHandlerRegistry(MatrixElement source, bool isBlocking = true)
    {
        Source = source;
        IsBlocking = isBlocking;
    }

    internal sealed class HandlerEntry
    {
        internal GameState Binding;
        internal List<InputHandlerDelegate> Callbacks = new List<InputHandlerDelegate>();

        public HandlerEntry(GameState binding)
        {
            Binding = binding;
        }
    }
}
