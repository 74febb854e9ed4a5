/*
 * Averages the most recent values, up to a fixed capacity, using a circular buffer and a running
 * sum. This keeps each Add and each read of Average at constant cost. One lock guards every field,
 * so Add, Average and Reset each see consistent state.
 */
using System;
using System.Runtime.CompilerServices;

namespace fenvivik.Helpers
{
    public class ThreadSafeRunningAverage
    {
        private readonly double[] _values;
        private int _index;
        private int _count;
        private double _sum;
        private readonly int _capacity;
        private readonly object _lock = new();

        public ThreadSafeRunningAverage(int capacity)
        {
            if (capacity <= 0)
                throw new ArgumentOutOfRangeException(nameof(capacity), "Capacity must be positive");

            _values = new double[capacity];
            _capacity = capacity;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Add(double value)
        {
            lock (_lock)
            {
                // Once the buffer is full, the slot about to be overwritten is the oldest value,
                // so it is taken out of the sum. For example, with capacity 3 and values 1, 2, 3,
                // the sum is 6; adding 4 removes 1, giving a sum of 9 and an average of 3.
                if (_count == _capacity)
                    _sum -= _values[_index];
                else
                    _count++;

                _values[_index] = value;
                _sum += value;
                // The index wraps to zero after the last slot, so it always points at the oldest
                // value once the buffer is full.
                _index = (_index + 1) % _capacity;
            }
        }

        public double Average
        {
            get
            {
                // Returns 0 before any value is added or after Reset, rather than dividing by
                // zero.
                lock (_lock)
                    return _count > 0 ? _sum / _count : 0;
            }
        }

        public void Reset()
        {
            lock (_lock)
            {
                Array.Clear(_values, 0, _values.Length);
                _index = 0;
                _count = 0;
                _sum = 0;
            }
        }
    }
}
