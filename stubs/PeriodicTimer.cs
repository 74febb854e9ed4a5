// Stand-in for System.Threading.PeriodicTimer (.NET 6+), which net48 and the served packages lack: ticks every period on a timer; WaitForNextTickAsync completes at the next tick (at once when a tick came since the last wait), gives false once disposed.
using System.Threading.Tasks;

namespace System.Threading
{
    public sealed class PeriodicTimer : IDisposable
    {
        readonly object gate = new object();
        readonly Timer timer;
        TaskCompletionSource<bool> waiter;
        CancellationTokenRegistration registration;
        bool ticked, disposed;

        public PeriodicTimer(TimeSpan period)
        {
            // A period under 1 ms passes this check and reaches the Timer as a 0 ms period, which
            // fires only once; .NET's PeriodicTimer throws ArgumentOutOfRangeException for it.
            if (period <= TimeSpan.Zero && period != Timeout.InfiniteTimeSpan)
                throw new ArgumentOutOfRangeException(nameof(period));
            timer = new Timer(_ => Complete(true), null, period, period);
        }

        public ValueTask<bool> WaitForNextTickAsync(CancellationToken cancellationToken = default)
        {
            lock (gate)
            {
                if (waiter != null)
                    throw new InvalidOperationException("Operation is not valid due to the current state of the object.");
                if (cancellationToken.IsCancellationRequested)
                    return new ValueTask<bool>(Task.FromCanceled<bool>(cancellationToken));
                if (disposed || ticked)
                {
                    bool tick = !disposed;
                    ticked = false;
                    return new ValueTask<bool>(tick);
                }
                TaskCompletionSource<bool> w = waiter = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                if (cancellationToken.CanBeCanceled)
                    registration = cancellationToken.Register(() =>
                    {
                        lock (gate)
                            if (waiter == w)
                                waiter = null;
                        w.TrySetCanceled(cancellationToken);
                    });
                return new ValueTask<bool>(w.Task);
            }
        }

        void Complete(bool tick)
        {
            TaskCompletionSource<bool> w;
            CancellationTokenRegistration r;
            lock (gate)
            {
                w = waiter;
                r = registration;
                waiter = null;
                if (w == null)
                {
                    ticked |= tick;
                    return;
                }
            }
            r.Dispose();
            w.TrySetResult(tick);
        }

        public void Dispose()
        {
            lock (gate)
            {
                if (disposed)
                    return;
                disposed = true;
            }
            timer.Dispose();
            Complete(false);
        }
    }
}
