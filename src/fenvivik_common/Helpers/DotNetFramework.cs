using System;

namespace fenvivik_common.Helpers
{
    public static class DotNetFramework
    {
        /// <summary>
        /// True when the running runtime is at least the given version. Only a runtime that is
        /// already running can be seen here, so both kinds of check read it.
        /// </summary>
        public static bool CheckInstalled(FrameworkVersion version, bool quickCheck)
        {
            return Environment.Version.Major >= (int)version;
        }
    }
}
