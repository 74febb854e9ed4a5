using System.Collections.Generic;
using System.IO;

namespace System.ExtensionMethods
{
    public static class GeneralExtensions
    {
        /// <summary>
        /// True when both lists hold equal items in the same order.
        /// </summary>
        public static bool CompareTo<T>(this List<T> list, List<T> other)
        {
            if (list == null || other == null)
                return list == other;
            if (list.Count != other.Count)
                return false;
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < list.Count; i++)
                if (!comparer.Equals(list[i], other[i]))
                    return false;
            return true;
        }

        /// <summary>
        /// Inserts the item after every item that does not sort after it, keeping the list sorted.
        /// </summary>
        public static void AddInPlace<T>(this List<T> list, T item) where T : IComparable<T>
        {
            int index = list.BinarySearch(item);
            if (index < 0)
                index = ~index;
            while (index < list.Count && list[index].CompareTo(item) <= 0)
                index++;
            list.Insert(index, item);
        }

        public static string PathSanitise(this string path)
        {
            return path.Trim().Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        }
    }
}
