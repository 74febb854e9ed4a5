using System;
using System.Threading;

namespace fenvivik_common.Helpers
{
    /// <summary>
    /// Holds a named mutex keyed by a Guid while this process is the running instance.
    /// </summary>
    public class SingleInstance : IDisposable
    {
        private Mutex mutex;

        /// <summary>
        /// True when this instance owns the mutex.
        /// </summary>
        public bool IsFirstInstance { get; private set; }

        /// <summary>
        /// Waits up to timeout ms for the mutex and throws TooManyInstancesException when another
        /// instance keeps it. A negative timeout only checks once and never throws.
        /// </summary>
        public SingleInstance(Guid guid, int timeout)
        {
            mutex = new Mutex(false, guid.ToString());

            try
            {
                IsFirstInstance = mutex.WaitOne(Math.Max(0, timeout), false);
            }
            catch (AbandonedMutexException)
            {
                IsFirstInstance = true;
            }

            if (!IsFirstInstance && timeout >= 0)
            {
                mutex.Close();
                mutex = null;
                throw new TooManyInstancesException();
            }
        }

        public void Dispose()
        {
            if (mutex == null)
                return;

            try
            {
                if (IsFirstInstance)
                    mutex.ReleaseMutex();
            }
            catch (ApplicationException) { }

            mutex.Close();
            mutex = null;
            IsFirstInstance = false;
        }
    }
}
