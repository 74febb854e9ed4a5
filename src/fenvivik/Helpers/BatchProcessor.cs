using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace fenvivik.Helpers
{
    /// <summary>
    /// Collects items and hands them to the handler in batches of up to batchSize, every interval.
    /// Items past capacity are dropped.
    /// </summary>
    public class BatchProcessor<T>
    {
        private readonly Func<List<T>, Task> handler;
        private readonly int batchSize;
        private readonly int capacity;
        private readonly Queue<T> queue = new Queue<T>();
        private readonly Timer timer;
        private int running;

        public BatchProcessor(Func<List<T>, Task> handler, int batchSize, int capacity, TimeSpan interval)
        {
            this.handler = handler;
            this.batchSize = batchSize;
            this.capacity = capacity;
            timer = new Timer(delegate { Flush(); }, null, interval, interval);
        }

        public bool Add(T item)
        {
            lock (queue)
            {
                if (queue.Count >= capacity)
                    return false;
                queue.Enqueue(item);
                return true;
            }
        }

        private async void Flush()
        {
            if (Interlocked.Exchange(ref running, 1) == 1)
                return;

            try
            {
                while (true)
                {
                    List<T> batch = new List<T>();
                    lock (queue)
                        while (batch.Count < batchSize && queue.Count > 0)
                            batch.Add(queue.Dequeue());
                    if (batch.Count == 0)
                        break;
                    await handler(batch);
                }
            }
            catch { }
            finally
            {
                running = 0;
            }
        }
    }
}
