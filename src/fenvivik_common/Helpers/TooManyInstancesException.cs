using System;

namespace fenvivik_common.Helpers
{
    /// <summary>
    /// Another instance holds the single-instance mutex.
    /// </summary>
    public class TooManyInstancesException : Exception
    {
    }
}
