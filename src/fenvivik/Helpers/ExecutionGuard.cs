using System;
using System.Runtime.InteropServices;

namespace fenvivik.Helpers
{
    /// <summary>
    /// Keeps the given execution state flags (1: system required) set for the scope's lifetime.
    /// </summary>
    internal sealed class ExecutionGuard : IDisposable
    {
        private const uint ES_CONTINUOUS = 0x80000000;

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        internal ExecutionGuard(int flags)
        {
            SetState(ES_CONTINUOUS | (uint)flags);
        }

        public void Dispose()
        {
            SetState(ES_CONTINUOUS);
        }

        private static void SetState(uint flags)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return;

            try
            {
                SetThreadExecutionState(flags);
            }
            catch { }
        }
    }
}
