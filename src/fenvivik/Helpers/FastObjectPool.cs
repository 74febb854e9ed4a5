/*
 * Hands out reusable instances of T from a concurrent bag and falls back to the factory when the
 * bag is empty. A rough count is kept so that returns beyond maxSize are dropped. Each stored item
 * carries the time it entered the pool, and when maxRetention is set, items held longer than that
 * are discarded instead of reused.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading;

// ReSharper disable CheckNamespace

namespace fenvivik.Helpers;

public sealed class FastObjectPool<T> where T : class
{
    private readonly ConcurrentBag<(T Item, DateTime Timestamp)> pool = new();
    private readonly Func<T> factory;
    private readonly Action<T> reset;
    private readonly int maxSize;
    private readonly TimeSpan? maxRetention;
    private int count;

    public FastObjectPool(int initialSize = 32, int maxSize = 1024, Action<T> reset = null, 
                         Func<T> factory = null, TimeSpan? maxRetention = null)
    {
        if (initialSize < 0 || maxSize < 0)
            throw new ArgumentOutOfRangeException(StringTable.Lookup(1402561776));

        this.maxSize = maxSize;
        this.reset = reset ?? (_ => { });
        this.maxRetention = maxRetention;

        // An explicit factory wins; otherwise T needs a public parameterless constructor, or
        // construction fails here.
        this.factory = factory ?? CreateDefaultFactory() 
                               ?? throw new ArgumentNullException(nameof(factory), 
                                   $"Type {typeof(T)} has no default constructor and no factory was provided");

        // Prefilled items skip reset, and count can start above maxSize, in which case returns are
        // dropped until rentals bring it down.
        for (var i = 0; i < initialSize; i++)
        {
            pool.Add((this.factory(), DateTime.UtcNow));
            Interlocked.Increment(ref count);
        }
    }

    private static Func<T> CreateDefaultFactory()
    {
        return typeof(T).GetConstructor(Type.EmptyTypes) != null 
            ? () => (T)Activator.CreateInstance(typeof(T)) 
            : null;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public T Rent()
    {
        if (pool.TryTake(out var item))
        {
            Interlocked.Decrement(ref count);
            
            // An expired item is dropped without being reset, and a fresh one from the factory
            // takes its place.
            if (maxRetention.HasValue && DateTime.UtcNow - item.Timestamp > maxRetention.Value)
                return factory();
                
            return item.Item;
        }
        return factory();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool TryRent([MaybeNullWhen(false)] out T item)
    {
        if (pool.TryTake(out var pooledItem))
        {
            Interlocked.Decrement(ref count);
            
            // Unlike Rent, an expired item makes this call report failure, so false does not
            // always mean the pool was empty.
            if (maxRetention.HasValue && DateTime.UtcNow - pooledItem.Timestamp > maxRetention.Value)
            {
                item = null;
                return false;
            }
            
            item = pooledItem.Item;
            return true;
        }

        item = null;
        return false;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Return(T item)
    {
        if (item == null)
            return;

        reset(item);

        // note: count can go slightly over maxSize due to race conditions
        // but this is acceptable to avoid lock contention
        if (Interlocked.Increment(ref count) <= maxSize)
            pool.Add((item, DateTime.UtcNow));
        else
            Interlocked.Decrement(ref count);
    }

    public void Clear()
    {
        while (pool.TryTake(out _)) { }
        Interlocked.Exchange(ref count, 0);
    }

    public int Count => Volatile.Read(ref count);
}
