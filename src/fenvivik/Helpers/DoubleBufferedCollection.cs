/*
 * Keeps a list in two buffers. Each write copies the active buffer into the other, applies the
 * change there and then switches, all under a write lock. Readers take the read lock and get
 * either an array copy or a span handed to a callback, so they never see a partly applied change.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;

namespace fenvivik.Helpers;

public sealed class DoubleBufferedCollection<T>
{
    private int activeBuffer;
    private readonly List<T>[] buffers = new List<T>[2];
    /// <summary>
    /// With NoRecursion, calling Add or Update from inside a Read callback or an update action
    /// throws instead of deadlocking.
    /// </summary>
    private readonly ReaderWriterLockSlim updateLock = new(LockRecursionPolicy.NoRecursion);

    public DoubleBufferedCollection(int initialCapacity = 16)
    {
        buffers[0] = new List<T>(initialCapacity);
        buffers[1] = new List<T>(initialCapacity);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Add(T item)
    {
        updateLock.EnterWriteLock();
        try
        {
            var nextBuffer = 1 - activeBuffer;
            buffers[nextBuffer].Clear();
            // Each Add copies the whole active list, so adding n items one by one costs on the
            // order of n squared copies; Update batches changes into one copy.
            buffers[nextBuffer].AddRange(buffers[activeBuffer]);
            buffers[nextBuffer].Add(item);
            activeBuffer = nextBuffer;
        }
        finally
        {
            updateLock.ExitWriteLock();
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Update(Action<List<T>> updateAction)
    {
        updateLock.EnterWriteLock();
        try
        {
            var nextBuffer = 1 - activeBuffer;
            buffers[nextBuffer].Clear();
            buffers[nextBuffer].AddRange(buffers[activeBuffer]);
            updateAction(buffers[nextBuffer]);
            // If updateAction throws, the switch is skipped and the active buffer stays as it was;
            // the half-edited buffer is cleared by the next write.
            activeBuffer = nextBuffer;
        }
        finally
        {
            updateLock.ExitWriteLock();
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ReadOnlySpan<T> GetCurrent()
    {
        updateLock.EnterReadLock();
        try
        {
            // The span is used after the read lock is released, so it covers a copy of the active
            // list that later writes do not touch.
            return buffers[activeBuffer].ToArray();
        }
        finally
        {
            updateLock.ExitReadLock();
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public TResult Read<TResult>(SpanReader<TResult> readFunc)
    {
        updateLock.EnterReadLock();
        try
        {
            // The span points at the live list and must not escape readFunc, because later writes
            // may clear and refill that list.
            return readFunc(CollectionsMarshal.AsSpan(buffers[activeBuffer]));
        }
        finally
        {
            updateLock.ExitReadLock();
        }
    }

    public delegate TResult SpanReader<TResult>(ReadOnlySpan<T> span);
}
