/*
 * Keeps values in a concurrent dictionary, each with an absolute expiry time, and removes them
 * lazily. Reads treat an entry as absent once its expiry is no longer after the current UTC tick
 * count, even while it is still stored. Expired entries are deleted by Evict, which runs on a
 * timer loop started in the constructor and from Set whenever the count passes the size limit.
 * GetOrAdd and GetOrAddAsync read first; on a miss they call the factory and store the result
 * through Set. Disposing cancels the loop's token and releases the timer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace fenvivik.Helpers
{
    public sealed class ThreadSafeCache<TKey, TValue> : IDisposable, IAsyncDisposable where TKey : notnull
    {
        /// <summary>
        /// Entries are replaced as whole immutable structs, never modified in place, so a reader
        /// sees either the old or the new value and expiry.
        /// </summary>
        private readonly ConcurrentDictionary<TKey, CacheEntry> _cache = new();
        private readonly TimeSpan _defaultExpiration;
        private readonly PeriodicTimer _cleanupTimer;
        private readonly CancellationTokenSource _cleanupTokenSource = new();
        /// <summary>
        /// Exceeding this count only triggers Evict, and Evict removes expired entries only.
        /// </summary>
        private readonly int _maxSize;
        private readonly Task _cleanupTask;

        public ThreadSafeCache(TimeSpan defaultExpiration, int maxSize = 1000, TimeSpan? cleanupInterval = null)
        {
            _defaultExpiration = defaultExpiration;
            _maxSize = maxSize;
            // When no interval is given, the cleanup loop runs once a minute.
            _cleanupTimer = new PeriodicTimer(cleanupInterval ?? TimeSpan.FromMinutes(1));
            // The loop starts here without being awaited; the task is kept so DisposeAsync can
            // wait for it to finish.
            _cleanupTask = RunCleanupAsync(_cleanupTokenSource.Token);
        }

        /// <summary>
        /// Returns UTC time in 100-nanosecond ticks, so expiry comparisons do not shift with the
        /// local time zone.
        /// </summary>
        private static long FastTickCount() => DateTime.UtcNow.Ticks;

        private async Task RunCleanupAsync(CancellationToken token)
        {
            try
            {
                // Cancelling the token makes this wait throw OperationCanceledException, caught
                // below; a false result from a disposed timer also ends the loop.
                while (await _cleanupTimer.WaitForNextTickAsync(token).ConfigureAwait(false))
                {
                    Evict();
                }
            }
            catch (OperationCanceledException)
            {
                // Normal cancellation, ignore
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TValue GetOrAdd(TKey key, Func<TKey, TValue> valueFactory, TimeSpan? expiration = null)
        {
            // The strict greater-than treats an entry expiring exactly now as missing, which
            // matches Evict's less-or-equal test.
            if (_cache.TryGetValue(key, out var entry) && entry.GetExpiryTicks() > FastTickCount())
                return entry.Value;

            // The lookup and the store are separate steps, so concurrent callers missing the same
            // key can each run the factory, and the last Set wins. If the factory throws, nothing
            // is stored.
            var value = valueFactory(key);
            Set(key, value, expiration);
            return value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public async ValueTask<TValue> GetOrAddAsync(
            TKey key,
            Func<TKey, ValueTask<TValue>> valueFactory,
            TimeSpan? expiration = null)
        {
            if (_cache.TryGetValue(key, out var entry) && entry.GetExpiryTicks() > FastTickCount())
                return entry.Value;

            // If the awaited factory throws, the exception reaches the caller and the key stays
            // absent.
            var value = await valueFactory(key).ConfigureAwait(false);
            Set(key, value, expiration);
            return value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Set(TKey key, TValue value, TimeSpan? expiration = null)
        {
            // The expiry is absolute, not relative. For example, with a five-minute default, the
            // entry expires 3,000,000,000 ticks after now. A zero or negative expiration makes the
            // entry unreadable at once.
            var expirationTicks = FastTickCount() + (expiration?.Ticks ?? _defaultExpiration.Ticks);

            // The indexer overwrites an existing entry, so re-setting a key also restarts its
            // expiry.
            _cache[key] = new CacheEntry(value, expirationTicks);

            if (_cache.Count > _maxSize)
                Evict();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool TryGetValue(TKey key, [MaybeNullWhen(false)] out TValue value)
        {
            if (_cache.TryGetValue(key, out var entry) && entry.GetExpiryTicks() > FastTickCount())
            {
                // The null-forgiving operator covers TValue types that allow null; the stored
                // value is returned as is.
                value = entry.Value!;
                return true;
            }

            value = default;
            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Remove(TKey key) => _cache.TryRemove(key, out _);

        public void Clear() => _cache.Clear();

        private void Evict()
        {
            // All entries are compared against one timestamp taken here. The matching keys are
            // copied into an array before any removal.
            var currentTicks = FastTickCount();

            // Find expired entries
            var expiredKeys = _cache.Where(kvp => kvp.Value.GetExpiryTicks() <= currentTicks)
                .Select(kvp => kvp.Key)
                .ToArray();

            // TryRemove ignores keys that another thread has already removed.
            foreach (var key in expiredKeys)
                _cache.TryRemove(key, out _);
        }

        /// <summary>
        /// The expirationTicks constructor parameter is captured and exposed only through
        /// GetExpiryTicks, not as a property. Equality, hashing and ToString all combine it with
        /// Value.
        /// </summary>
        private readonly struct CacheEntry(TValue value, long expirationTicks) : IEquatable<CacheEntry>
        {
            public TValue Value { get; init; } = value;

            public long GetExpiryTicks() => expirationTicks;

            public override string ToString()
            {
                var builder = new System.Text.StringBuilder();
                builder.Append(nameof(CacheEntry) + " { ");
                if (PrintMembers(builder))
                    builder.Append(' ');
                builder.Append('}');

                return builder.ToString();
            }

            private bool PrintMembers(System.Text.StringBuilder builder)
            {
                builder.Append(nameof(Value));
                builder.Append(" = ");
                builder.Append((object?)this.Value);
                builder.Append(", ");
                builder.Append("ExpirationTicks");
                builder.Append(" = ");
                builder.Append(this.GetExpiryTicks().ToString());
                return true;
            }

            public static bool operator !=(CacheEntry left, CacheEntry right) => !(left == right);
            public static bool operator ==(CacheEntry left, CacheEntry right) => left.Equals(right);

            /// <summary>
            /// Mixes the value's hash with the expiry's hash using a multiplier, so entries with
            /// the same value but different expiries usually hash differently.
            /// </summary>
            public override int GetHashCode()
                => (EqualityComparer<TValue>.Default.GetHashCode(Value!) * -1521134295 + EqualityComparer<long>.Default.GetHashCode(GetExpiryTicks()));

            public override bool Equals(object? obj)
                => obj is CacheEntry entry && Equals(entry);

            public bool Equals(CacheEntry other)
                => EqualityComparer<TValue>.Default.Equals(Value, other.Value) &&
                    EqualityComparer<long>.Default.Equals(GetExpiryTicks(), other.GetExpiryTicks());

            public void Deconstruct(out TValue value, out long expiryTicks)
            {
                value = this.Value;
                expiryTicks = this.GetExpiryTicks();
            }
        }

        /// <summary>
        /// Unlike DisposeAsync, this does not wait for the cleanup task, so an Evict pass already
        /// running can still finish afterwards.
        /// </summary>
        public void Dispose()
        {
            _cleanupTokenSource.Cancel();
            _cleanupTimer.Dispose();
            _cleanupTokenSource.Dispose();
            GC.SuppressFinalize(this);
        }

        public async ValueTask DisposeAsync()
        {
            _cleanupTokenSource.Cancel();
            _cleanupTimer.Dispose();
            _cleanupTokenSource.Dispose();
            try
            {
                // The token is already cancelled, so this wait only lets the loop end; any
                // exception from it is swallowed.
                await _cleanupTask.ConfigureAwait(false);
            }
            catch
            {
                // ignored
            }

            GC.SuppressFinalize(this);
        }
    }
}
