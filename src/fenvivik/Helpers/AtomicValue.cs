using System;

namespace fenvivik.Helpers
{
    /// <summary>
    /// A value read and written under one lock, so threads see whole values.
    /// </summary>
    public class AtomicValue<T>
    {
        private readonly object sync = new object();
        private T value;

        public AtomicValue(T initial)
        {
            value = initial;
        }

        public T Get()
        {
            lock (sync)
                return value;
        }

        public void Set(T newValue)
        {
            lock (sync)
                value = newValue;
        }

        /// <summary>
        /// Replaces the value with the function's result in one step and returns it.
        /// </summary>
        public T Update(Func<T, T> change)
        {
            lock (sync)
                return value = change(value);
        }
    }
}
