/*
 * Static state: an active count, a list of results and a queue of LetterboxBorders.
 */
using System.Collections.Generic;

internal static class RequestQueue
{
    private static int activeCount;
    private static List<bool> results = new List<bool>();
    private static readonly Queue<LetterboxBorders> queue = new Queue<LetterboxBorders>();
}
