/*
 * A collection of UniformInfo values held in a dictionary keyed by name. Enumeration yields the
 * values only, and the non-generic enumerator reuses the generic one.
 */
using System.Collections.Generic;

internal sealed class NamedItemCollection : System.Collections.Generic.IEnumerable<UniformInfo>, System.Collections.IEnumerable
{
    private ResourceGuard resourceGuard;
    private bool kinect;
    private Dictionary<string, UniformInfo> items = new Dictionary<string, UniformInfo>();

    internal NamedItemCollection(ResourceGuard guard)
    {
        resourceGuard = guard;
    }

    public IEnumerator<UniformInfo> GetEnumerator()
    {
        foreach (KeyValuePair<string, UniformInfo> item in items)
        {
            // Values are yielded lazily in dictionary order. Changing the dictionary during
            // enumeration makes the next step throw InvalidOperationException.
            yield return item.Value;
        }
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
