// Stand-in for Amib.Threading's SmartThreadPool: queued work runs for real on the pool's own threads, highest priority first, with the thread count, idle timeout, background flag and thread priority of its STPStartInfo.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Amib.Threading
{
    public delegate void Action();

    public delegate object WorkItemCallback(object state);

    public enum WorkItemPriority { Lowest, BelowNormal, Normal, AboveNormal, Highest }

    public class STPStartInfo
    {
        public int MaxWorkerThreads { get; set; } = 25;
        public int IdleTimeout { get; set; } = 60000;
        public bool AreThreadsBackground { get; set; } = true;
        public ThreadPriority ThreadPriority { get; set; } = ThreadPriority.Normal;
    }

    public interface IWorkItemResult
    {
        bool IsCompleted { get; }
        bool IsCanceled { get; }
        object Result { get; }
        Exception Exception { get; }
        bool Cancel();
        object GetResult();
    }

    public class SmartThreadPool : IDisposable
    {
        sealed class WorkItem : IWorkItemResult
        {
            internal SmartThreadPool Pool;
            internal WorkItemCallback Callback;
            internal object State;
            internal bool Started;
            public bool IsCompleted { get; internal set; }
            public bool IsCanceled { get; internal set; }
            public object Result { get; internal set; }
            public Exception Exception { get; internal set; }

            public bool Cancel()
            {
                lock (Pool.gate)
                {
                    if (Started || IsCompleted)
                        return IsCanceled;
                    Pool.queues[(int)Pool.priorities[this]].Remove(this);
                    Pool.priorities.Remove(this);
                    Finish(null, null, true);
                    return true;
                }
            }

            internal void Finish(object result, Exception e, bool canceled)
            {
                Result = result;
                Exception = e;
                IsCanceled = canceled;
                IsCompleted = true;
                Monitor.PulseAll(Pool.gate);
            }

            // Waits for the work to finish; work that threw rethrows here, and cancelled work
            // gives null.
            public object GetResult()
            {
                // A cancelled item ends with a null Exception, so it returns a null Result here,
                // unlike Amib.Threading, whose GetResult throws WorkItemCancelException for
                // cancelled work.
                lock (Pool.gate)
                    while (!IsCompleted)
                        Monitor.Wait(Pool.gate);
                if (Exception != null)
                    throw new WorkItemResultException("The work item threw an exception.", Exception);
                return Result;
            }
        }

        readonly object gate = new object();
        readonly STPStartInfo startInfo;
        readonly LinkedList<WorkItem>[] queues = new LinkedList<WorkItem>[5];
        readonly Dictionary<WorkItem, WorkItemPriority> priorities = new Dictionary<WorkItem, WorkItemPriority>();
        readonly List<Thread> threads = new List<Thread>();
        int idleThreads, inUse;
        bool shutdown;

        public SmartThreadPool() : this(new STPStartInfo()) { }

        public SmartThreadPool(STPStartInfo stpStartInfo)
        {
            startInfo = stpStartInfo;
            for (int i = 0; i < queues.Length; i++)
                queues[i] = new LinkedList<WorkItem>();
        }

        public int InUseThreads { get { lock (gate) return inUse; } }
        public int ActiveThreads { get { lock (gate) return threads.Count; } }
        public int WaitingCallbacks { get { lock (gate) return priorities.Count; } }
        public bool IsIdle { get { lock (gate) return inUse == 0 && priorities.Count == 0; } }

        public IWorkItemResult QueueWorkItem(Action action) => QueueWorkItem(action, WorkItemPriority.Normal);

        public IWorkItemResult QueueWorkItem(Action action, WorkItemPriority priority) => QueueWorkItem(state => { action(); return null; }, null, priority);

        public IWorkItemResult QueueWorkItem(WorkItemCallback callback, object state) => QueueWorkItem(callback, state, WorkItemPriority.Normal);

        public IWorkItemResult QueueWorkItem(WorkItemCallback callback, object state, WorkItemPriority priority)
        {
            lock (gate)
            {
                if (shutdown)
                    throw new ObjectDisposedException(GetType().Name);
                WorkItem item = new WorkItem { Pool = this, Callback = callback, State = state };
                queues[(int)priority].AddLast(item);
                priorities[item] = priority;
                if (idleThreads < priorities.Count && threads.Count < Math.Max(1, startInfo.MaxWorkerThreads))
                {
                    Thread t = new Thread(Work) { IsBackground = startInfo.AreThreadsBackground, Priority = startInfo.ThreadPriority, Name = "SmartThreadPool Thread #" + threads.Count };
                    threads.Add(t);
                    t.Start();
                }
                Monitor.PulseAll(gate);
                return item;
            }
        }

        // A worker takes the oldest item of the highest priority, and ends after IdleTimeout ms
        // without work.
        void Work()
        {
            while (true)
            {
                WorkItem item = null;
                lock (gate)
                {
                    while (!shutdown && priorities.Count == 0)
                    {
                        idleThreads++;
                        bool signalled = Monitor.Wait(gate, startInfo.IdleTimeout);
                        idleThreads--;
                        if (!signalled && priorities.Count == 0)
                            break;
                    }
                    if (shutdown || priorities.Count == 0)
                    {
                        threads.Remove(Thread.CurrentThread);
                        Monitor.PulseAll(gate);
                        return;
                    }
                    for (int p = queues.Length - 1; item == null; p--)
                    {
                        if (queues[p].Count > 0)
                        {
                            item = queues[p].First.Value;
                            queues[p].RemoveFirst();
                        }
                    }
                    priorities.Remove(item);
                    item.Started = true;
                    inUse++;
                }
                object result = null;
                Exception error = null;
                try
                {
                    result = item.Callback(item.State);
                }
                catch (Exception e)
                {
                    error = e;
                }
                lock (gate)
                {
                    inUse--;
                    item.Finish(result, error, false);
                }
            }
        }

        // Cancels every queued item; items already running finish.
        public void Cancel()
        {
            lock (gate)
            {
                foreach (LinkedList<WorkItem> queue in queues)
                {
                    foreach (WorkItem item in queue)
                        item.Finish(null, null, true);
                    queue.Clear();
                }
                priorities.Clear();
            }
        }

        public void WaitForIdle() => WaitForIdle(Timeout.Infinite);

        public bool WaitForIdle(int millisecondsTimeout)
        {
            Stopwatch waited = Stopwatch.StartNew();
            lock (gate)
            {
                while (inUse > 0 || priorities.Count > 0)
                {
                    int left = millisecondsTimeout == Timeout.Infinite ? Timeout.Infinite : millisecondsTimeout - (int)waited.ElapsedMilliseconds;
                    if (millisecondsTimeout != Timeout.Infinite && left <= 0)
                        return false;
                    Monitor.Wait(gate, left);
                }
                return true;
            }
        }

        public void Shutdown() => Shutdown(true, 0);

        // Queued work is cancelled; running work gets millisecondsTimeout to finish, and with
        // forceAbort the threads still running after that are aborted.
        public void Shutdown(bool forceAbort, int millisecondsTimeout)
        {
            Cancel();
            Thread[] running;
            lock (gate)
            {
                shutdown = true;
                Monitor.PulseAll(gate);
                running = threads.ToArray();
            }
            Stopwatch waited = Stopwatch.StartNew();
            foreach (Thread t in running)
            {
                if (t == Thread.CurrentThread)
                    continue;
                int left = millisecondsTimeout == Timeout.Infinite ? Timeout.Infinite : Math.Max(0, millisecondsTimeout - (int)waited.ElapsedMilliseconds);
                if (!t.Join(left) && forceAbort)
                    t.Abort();
            }
        }

        public void Dispose()
        {
            if (!shutdown)
                Shutdown();
        }
    }

    public class WorkItemResultException : Exception
    {
        public WorkItemResultException(string message, Exception inner) : base(message, inner) { }
    }
}
