/*
 * Wraps a value produced by a getter and reads it again through the game scheduler once it is
 * older than Interval milliseconds. The constructor reads the value at once. With repeat set, it
 * also schedules a refresh every interval; without it, a stale read queues a single refresh.
 * Writes through Value are refused, and disposal cancels the repeating refresh.
 */
using System;
using System.Threading;
using fenvivik;
using fenvivik.Helpers;
using fenvivik_common.Helpers;

internal sealed class CachedBindable<T0> : Bindable<T0>, IDisposable where T0 : IComparable
{
    internal readonly int Interval;
    private CachedBindable<T0>.ValueGetter<T0> getter;
    private ScheduledDelegate scheduled;
    private bool isDisposed = false;
    internal bool Blocking = true;
    private int lastRefresh = -1;

    public CachedBindable(CachedBindable<T0>.ValueGetter<T0> getter, int interval = 1000, bool repeat = false)
    {
        this.Interval = interval;
        this.getter = getter;
        this.Refresh();
        if (repeat)
        {
            this.scheduled = GameBase.Scheduler.AddDelayed(new VoidDelegate(this.Refresh), interval, true);
        }
    }

    internal bool IsScheduled()
    {
        return this.scheduled != null;
    }

    internal void Refresh()
    {
        base.Value = this.getter();
        this.lastRefresh = GameBase.Time;
    }

    private bool IsStale()
    {
        // A value is stale when it was never read or the interval has passed: with Interval 1000
        // and lastRefresh 5000, reads at 6001 and later are stale.
        return this.lastRefresh < 0 || GameBase.Time > this.lastRefresh + this.Interval;
    }

    public override T0 Value
    {
        get
        {
            if (this.IsStale())
            {
                if (!this.IsScheduled())
                {
                    GameBase.Scheduler.Add(new VoidDelegate(this.Refresh), false);
                }
                // With Blocking false, the reader polls every millisecond until a queued refresh
                // lands or the object is disposed; with Blocking true, the old value comes back at
                // once.
                if (!this.Blocking)
                {
                    while (this.IsStale() && !isDisposed)
                    {
                        Thread.Sleep(1);
                    }
                }
            }
            return base.Value;
        }
        set
        {
            throw new Exception(StringTable.Lookup(1402561275));
        }
    }

    protected void Dispose(bool disposing)
    {
        if (!this.isDisposed)
        {
            this.scheduled?.Cancel();
            this.isDisposed = true;
        }
    }

    ~CachedBindable()
    {
        this.Dispose(false);
    }

    void IDisposable.Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    internal delegate T1 ValueGetter<T1>();
}
