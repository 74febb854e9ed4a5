/*
 * Sorts state providers by progress, highest first, because Compare swaps x and y.
 */
using System.Collections.Generic;

internal sealed class SortComparer : IComparer<IStateProvider>
{
    public SortComparer()
    {
    }

    public int Compare(IStateProvider x, IStateProvider y)
    {
        return y.GetProgress().CompareTo(x.GetProgress());
    }
}
