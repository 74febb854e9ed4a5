// Stand-in for Environment.ProcessPath on .NET Framework/Mono: the path of the program's entry .exe, as .NET gives for an app host. It is in the global namespace so it takes precedence over Polyfill's version (the mono binary's path under Mono).
using System;
using System.Diagnostics;
using System.Reflection;

public static class EnvironmentProcessPathExtension
{
    extension(Environment)
    {
        public static string ProcessPath => Assembly.GetEntryAssembly()?.Location ?? Process.GetCurrentProcess().MainModule?.FileName;
    }
}
