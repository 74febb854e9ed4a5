using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using fenvivik_common.Helpers;

namespace fenvivik.Helpers
{
    /// <summary>
    /// Work queued from any thread and run on the thread that owns the scheduler, each time Update
    /// is called there.
    /// </summary>
    internal class Scheduler
    {
        private readonly Queue<VoidDelegate> queue = new Queue<VoidDelegate>();
        private readonly List<ScheduledDelegate> delayed = new List<ScheduledDelegate>();
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private int ownerThreadId = Thread.CurrentThread.ManagedThreadId;

        internal void SetOwnerThread()
        {
            ownerThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>
        /// Unless forced into the queue, work added on the owning thread runs at once.
        /// </summary>
        internal void Add(VoidDelegate task, bool forceScheduled = true)
        {
            if (!forceScheduled && Thread.CurrentThread.ManagedThreadId == ownerThreadId)
            {
                task();
                return;
            }

            lock (queue)
                queue.Enqueue(task);
        }

        internal ScheduledDelegate AddDelayed(VoidDelegate task, int delay, bool repeat = false)
        {
            ScheduledDelegate scheduled = new ScheduledDelegate(task, clock.ElapsedMilliseconds + delay, repeat ? delay : -1);
            lock (delayed)
                delayed.Add(scheduled);
            return scheduled;
        }

        /// <summary>
        /// Runs the due work; returns the number of tasks run.
        /// </summary>
        internal int Update()
        {
            List<VoidDelegate> run = new List<VoidDelegate>();
            long now = clock.ElapsedMilliseconds;
            lock (delayed)
            {
                for (int i = 0; i < delayed.Count; i++)
                {
                    ScheduledDelegate scheduled = delayed[i];
                    if (scheduled.Cancelled)
                    {
                        delayed.RemoveAt(i--);
                        continue;
                    }

                    if (scheduled.ExecutionTime > now)
                        continue;

                    run.Add(scheduled.Task);
                    if (scheduled.RepeatInterval < 0)
                        delayed.RemoveAt(i--);
                    else
                        scheduled.ExecutionTime = now + scheduled.RepeatInterval;
                }
            }

            lock (queue)
            {
                run.AddRange(queue);
                queue.Clear();
            }

            foreach (VoidDelegate task in run)
                task();
            return run.Count;
        }
    }

    internal class ScheduledDelegate
    {
        internal readonly VoidDelegate Task;
        internal long ExecutionTime;
        internal readonly int RepeatInterval;
        internal bool Cancelled;

        internal ScheduledDelegate(VoidDelegate task, long executionTime, int repeatInterval)
        {
            Task = task;
            ExecutionTime = executionTime;
            RepeatInterval = repeatInterval;
        }

        internal void Cancel()
        {
            Cancelled = true;
        }
    }
}
