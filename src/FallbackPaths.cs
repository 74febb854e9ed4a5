using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

/// <summary>
/// Paths found without the program's own file names.
/// </summary>
internal static class FallbackPaths
{
    /// <summary>
    /// The entry assembly's file, or the running process's main module when there is none.
    /// </summary>
    internal static string GetExecutablePath()
    {
        string location = Assembly.GetEntryAssembly()?.Location;
        if (!string.IsNullOrEmpty(location))
            return location;

        try
        {
            return System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
        }
        catch
        {
            return Path.Combine(AppContext.BaseDirectory, AppDomain.CurrentDomain.FriendlyName);
        }
    }

    internal static class Win32
    {
        [StructLayout(LayoutKind.Sequential)]
        internal struct WindowPlacement
        {
            public int Length;
            public int Flags;
            public int ShowCmd;
            public System.Drawing.Point MinPosition;
            public System.Drawing.Point MaxPosition;
            public System.Drawing.Rectangle NormalPosition;
        }
    }
}
