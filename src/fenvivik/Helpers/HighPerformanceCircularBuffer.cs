using System.Collections;
using System.Collections.Generic;

namespace fenvivik.Helpers
{
    /// <summary>
    /// Keeps the latest capacity items; once full, each add overwrites the oldest.
    /// </summary>
    public class HighPerformanceCircularBuffer<T> : IEnumerable<T>
    {
        private readonly T[] items;
        private int start;
        private int count;

        public HighPerformanceCircularBuffer(int capacity)
        {
            items = new T[capacity];
        }

        public int Count => count;

        public void Add(T item)
        {
            lock (items)
            {
                items[(start + count) % items.Length] = item;
                if (count < items.Length)
                    count++;
                else
                    start = (start + 1) % items.Length;
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            T[] copy;
            lock (items)
            {
                copy = new T[count];
                for (int i = 0; i < count; i++)
                    copy[i] = items[(start + i) % items.Length];
            }
            return ((IEnumerable<T>)copy).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
