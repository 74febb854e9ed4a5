using System.Collections;
using System.Collections.Generic;

namespace fenvivik.Helpers
{
    internal static class ListHelper
    {
        /// <summary>
        /// Exchanges list[index] with value.
        /// </summary>
        internal static void Swap<T>(IList<T> list, int index, ref T value)
        {
            T stored = list[index];
            list[index] = value;
            value = stored;
        }

        /// <summary>
        /// Exchanges the contents of the two lists.
        /// </summary>
        internal static void Swap<T>(List<T> first, List<T> second)
        {
            List<T> stored = new List<T>(first);
            first.Clear();
            first.AddRange(second);
            second.Clear();
            second.AddRange(stored);
        }

        internal static void ClearAll(IEnumerable<IList> lists)
        {
            foreach (IList list in lists)
                list?.Clear();
        }

        /// <summary>
        /// Removes the items found in both lists from both.
        /// </summary>
        internal static void RemoveDuplicateValues<T>(List<T> first, List<T> second)
        {
            HashSet<T> shared = new HashSet<T>(first);
            shared.IntersectWith(second);
            first.RemoveAll(shared.Contains);
            second.RemoveAll(shared.Contains);
        }
    }
}
