using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

/// <summary>
/// Runs the built game in a fresh folder under Mono, as the start command does, and closes its windows
/// the way a window manager would (WM_DELETE_WINDOW).
/// </summary>
static class GameProcess
{
    internal static string NewGameFolder()
    {
        string source = AppDomain.CurrentDomain.BaseDirectory;
        string folder = Path.Combine(Path.GetTempPath(), "fenvivik-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        foreach (string file in Directory.GetFiles(source))
            if (file.EndsWith(".dll") || file.EndsWith(".exe") || file.EndsWith(".config"))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        return folder;
    }

    static readonly System.Collections.Generic.List<Process> started = new System.Collections.Generic.List<Process>();

    static GameProcess()
    {
        // A failed test leaves no game running behind it.
        AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
        {
            foreach (Process process in started)
                try { if (!process.HasExited) process.Kill(); } catch { }
        };
    }

    internal static Process Start(string folder, params string[] args)
    {
        ProcessStartInfo info = new ProcessStartInfo("mono") { WorkingDirectory = folder, UseShellExecute = false };
        info.Arguments = "\"" + Path.Combine(folder, "fenvivik.exe") + "\"";
        foreach (string arg in args)
            info.Arguments += " \"" + arg + "\"";
        Process process = Process.Start(info);
        started.Add(process);
        return process;
    }

    /// <summary>
    /// The running game of that folder whose first argument is the given one (null: started with none).
    /// </summary>
    internal static Process FindByArgument(string folder, string argument)
    {
        string exe = Path.Combine(folder, "fenvivik.exe");
        foreach (string dir in Directory.GetDirectories("/proc"))
        {
            string[] parts;
            try { parts = File.ReadAllText(Path.Combine(dir, "cmdline")).Split('\0'); }
            catch { continue; }
            int at = Array.IndexOf(parts, exe);
            if (at < 0)
                continue;
            string first = at + 1 < parts.Length && parts[at + 1].Length > 0 ? parts[at + 1] : null;
            if (first == argument && int.TryParse(Path.GetFileName(dir), out int pid))
            {
                Process process = Process.GetProcessById(pid);
                started.Add(process);
                return process;
            }
        }
        return null;
    }

    /// <summary>
    /// Waits for a process that this one did not start to end (Mono cannot wait on such a process).
    /// </summary>
    internal static bool WaitForEnd(Process process, int milliseconds)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (Directory.Exists("/proc/" + process.Id))
        {
            if (watch.ElapsedMilliseconds > milliseconds)
                return false;
            Thread.Sleep(250);
        }
        return true;
    }

    /// <summary>
    /// Waits until a visible top-level window exists, for at most the given time, then lets start-up
    /// windows such as the splash settle for three seconds.
    /// </summary>
    internal static bool WaitForWindow(int milliseconds)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (watch.ElapsedMilliseconds < milliseconds)
        {
            if (VisibleWindows().Length > 0)
            {
                Thread.Sleep(3000);
                return true;
            }
            Thread.Sleep(250);
        }
        return false;
    }

    /// <summary>
    /// Asks every visible top-level window to close.
    /// </summary>
    /// <summary>
    /// Asks every visible top-level window to close, again every two seconds while the game is still running, since
    /// its main window may open after a start-up window was closed.
    /// </summary>
    internal static void CloseWindows(Process game)
    {
        for (int i = 0; i < 15 && !game.HasExited; i++)
        {
            CloseWindows();
            game.WaitForExit(2000);
        }
    }

    /// <summary>
    /// Runs xdotool with the given arguments (keys, mouse moves and clicks) on the display and waits for it.
    /// </summary>
    internal static void Xdotool(string arguments)
    {
        using (Process tool = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false }))
            tool.WaitForExit();
    }

    internal static void CloseWindows()
    {
        IntPtr display = XOpenDisplay(null);
        IntPtr protocols = XInternAtom(display, "WM_PROTOCOLS", false);
        IntPtr delete = XInternAtom(display, "WM_DELETE_WINDOW", false);
        foreach (IntPtr window in VisibleWindows())
        {
            long[] ev = new long[24];
            ev[0] = 33; // ClientMessage
            ev[3] = (long)display;
            ev[4] = (long)window;
            ev[5] = (long)protocols;
            ev[6] = 32; // format
            ev[7] = (long)delete;
            XSendEvent(display, window, false, 0, ev);
        }
        XFlush(display);
        XCloseDisplay(display);
    }

    internal static IntPtr[] VisibleWindows()
    {
        IntPtr display = XOpenDisplay(null);
        if (display == IntPtr.Zero)
            return new IntPtr[0];
        try
        {
            XQueryTree(display, XDefaultRootWindow(display), out _, out _, out IntPtr children, out int count);
            var visible = new System.Collections.Generic.List<IntPtr>();
            for (int i = 0; i < count; i++)
            {
                IntPtr window = Marshal.ReadIntPtr(children, i * IntPtr.Size);
                int[] attributes = new int[64];
                XGetWindowAttributes(display, window, attributes);
                if (attributes[23] == 2) // map_state == IsViewable
                    visible.Add(window);
            }
            if (children != IntPtr.Zero)
                XFree(children);
            return visible.ToArray();
        }
        finally
        {
            XCloseDisplay(display);
        }
    }

    [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(string name);
    [DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr display);
    [DllImport("libX11.so.6")] static extern IntPtr XDefaultRootWindow(IntPtr display);
    [DllImport("libX11.so.6")] static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
    [DllImport("libX11.so.6")] static extern int XGetWindowAttributes(IntPtr display, IntPtr window, int[] attributes);
    [DllImport("libX11.so.6")] static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
    [DllImport("libX11.so.6")] static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, long mask, long[] ev);
    [DllImport("libX11.so.6")] static extern int XFlush(IntPtr display);
    [DllImport("libX11.so.6")] static extern int XFree(IntPtr data);
}
