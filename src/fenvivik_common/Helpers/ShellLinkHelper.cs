/*
 * Provides two shell helpers, and both test the OS platform first. One sets the process's explicit
 * AppUserModelID through shell32. The other creates a launcher for a program, through the
 * WScript.Shell COM object on Windows and as a desktop-entry text file elsewhere.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace fenvivik_common.Helpers
{
    public static class ShellLinkHelper
    {
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SetCurrentProcessExplicitAppUserModelID(string appId, int unused = 0);

        private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        /// <summary>
        /// Groups this process's windows in the taskbar under the id (Windows only).
        /// </summary>
        public static void SetCurrentProcessExplicitAppUserModelID(string appId)
        {
            if (!IsWindows)
                return;

            try
            {
                // When shell32 does not export this function, the call throws
                // EntryPointNotFoundException, which is swallowed, so the id is simply not set.
                SetCurrentProcessExplicitAppUserModelID(appId, 0);
            }
            catch (EntryPointNotFoundException) { }
        }

        /// <summary>
        /// Writes a shortcut to target: a shell link on Windows, a desktop entry elsewhere.
        /// fallbackArguments are used when arguments is empty.
        /// </summary>
        public static void CreateShortcut(string shortcutPath, string targetPath, string arguments, string description, string workingDirectory,
                                          string iconPath, int iconIndex, string fallbackArguments, int showCommand, string appUserModelId)
        {
            string args = string.IsNullOrEmpty(arguments) ? fallbackArguments : arguments;
            // Only null falls back to the target's folder; an empty string is passed on as is.
            string directory = workingDirectory ?? Path.GetDirectoryName(targetPath);

            if (IsWindows)
            {
                // The COM object is late-bound through dynamic, so its members are resolved only
                // at run time.
                dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
                dynamic link = shell.CreateShortcut(shortcutPath);
                link.TargetPath = targetPath;
                link.Arguments = args;
                link.Description = description;
                link.WorkingDirectory = directory;
                // The icon location takes the form path,index, e.g. "app.exe,2".
                link.IconLocation = iconPath + "," + iconIndex;
                link.WindowStyle = showCommand;
                link.Save();
                return;
            }

            // The entry starts the target through mono with the path quoted and args appended as
            // given. The icon index and show command are not used here, and the AppUserModelID
            // becomes StartupWMClass.
            File.WriteAllText(shortcutPath, "[Desktop Entry]\nType=Application\nName=" + Path.GetFileNameWithoutExtension(shortcutPath) +
                                            "\nComment=" + description + "\nExec=mono \"" + targetPath + "\" " + args + "\nPath=" + directory +
                                            "\nIcon=" + iconPath + "\nStartupWMClass=" + appUserModelId + "\n");
        }
    }
}
