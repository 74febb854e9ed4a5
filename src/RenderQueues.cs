/*
 * Two shared static lists of CallbackSprite, pending and active, with no logic.
 */
using System.Collections.Generic;

internal static class RenderQueues
{
    internal static List<CallbackSprite> PendingRequests = new List<CallbackSprite>();

    internal static List<CallbackSprite> ActiveRequests = new List<CallbackSprite>();
}
