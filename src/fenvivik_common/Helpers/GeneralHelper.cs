/*
 * Gathers helpers for files, paths, text and the registry, with Windows and other platforms taking
 * separate branches through IsWindows. FileDelete and FileMove report failure by returning false
 * instead of throwing. RecursiveMove builds on FileMove and falls back to a copy when a move
 * fails. The text helpers filter or reshape strings one character at a time. RegistryDelete
 * changes nothing off Windows. SetDirectoryPermissions grants access on Windows and only clears
 * read-only flags elsewhere.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace fenvivik_common.Helpers
{
    public static class GeneralHelper
    {
        /// <summary>
        /// The flag that asks MoveFileEx to carry the operation out at the next system restart
        /// instead of now.
        /// </summary>
        private const int MOVEFILE_DELAY_UNTIL_REBOOT = 0x4;

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool MoveFileEx(string lpExistingFileName, string lpNewFileName, int dwFlags);

        /// <summary>
        /// Windows NT-based systems report Win32NT. Every other platform takes the non-Windows
        /// branches below.
        /// </summary>
        private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        /// <summary>
        /// True when no file is left at the path; false when deleting failed or a directory is
        /// in the way.
        /// </summary>
        public static bool FileDelete(string path)
        {
            try
            {
                // A directory at the path can't be removed as a file, so the path counts as not
                // cleared.
                if (Directory.Exists(path))
                    return false;
                if (File.Exists(path))
                {
                    // Clearing the attributes first lets a read-only file be deleted. Any
                    // exception, such as a file still in use, ends in false.
                    File.SetAttributes(path, FileAttributes.Normal);
                    File.Delete(path);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Windows removes the file or empty folder at the next restart; elsewhere it goes now.
        /// </summary>
        public static void FileDeleteOnReboot(string path)
        {
            if (IsWindows)
            {
                // Passing null as the new name makes MoveFileEx record a deletion instead of a
                // rename.
                MoveFileEx(path, null, MOVEFILE_DELAY_UNTIL_REBOOT);
                return;
            }

            // Without the recursive flag, Directory.Delete needs the folder to be empty and throws
            // otherwise.
            if (Directory.Exists(path))
                Directory.Delete(path);
            else
                File.Delete(path);
        }

        public static bool FileMove(string source, string destination, bool overwrite)
        {
            try
            {
                // This form of File.Move throws when the destination exists, so with overwrite set
                // the old file is deleted first. Any exception becomes false.
                if (overwrite && File.Exists(destination))
                    File.Delete(destination);
                File.Move(source, destination);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Moves every file and folder below source into destination, replacing files there, and
        /// removes source afterwards.
        /// </summary>
        public static void RecursiveMove(string source, string destination)
        {
            // CreateDirectory does nothing when the folder already exists, so moving into an
            // existing tree merges with it.
            Directory.CreateDirectory(destination);
            foreach (string file in Directory.GetFiles(source))
            {
                string target = Path.Combine(destination, Path.GetFileName(file));
                // When the move fails, the file is copied over the target instead and the original
                // is left for the final delete of source. If the copy also fails, it throws out of
                // the whole method.
                if (!FileMove(file, target, true))
                    File.Copy(file, target, true);
            }
            // Each subfolder is merged by recursion into the folder of the same name under
            // destination.
            foreach (string dir in Directory.GetDirectories(source))
                RecursiveMove(dir, Path.Combine(destination, Path.GetFileName(dir)));
            try
            {
                // An error here, such as a file still in use, is swallowed and leaves the rest of
                // source in place.
                Directory.Delete(source, true);
            }
            catch { }
        }

        /// <summary>
        /// Length of the longest full path below the directory (or of the path itself).
        /// </summary>
        public static int GetMaxPathLength(string directory)
        {
            // Starting from the folder's own full path means an empty or missing folder still
            // gives a length. For C:\a holding only C:\a\bc.txt, the result is 11.
            int max = Path.GetFullPath(directory).Length;
            if (Directory.Exists(directory))
                foreach (string entry in Directory.GetFileSystemEntries(directory, "*", SearchOption.AllDirectories))
                    max = Math.Max(max, Path.GetFullPath(entry).Length);
            return max;
        }

        public static string GetTempPath(string name)
        {
            return Path.Combine(Path.GetTempPath(), name);
        }

        public static FileType GetFileType(string path)
        {
            // Only the last extension counts and case is ignored: "song.OSZ" gives Osz,
            // "x.osz.part" gives Temporary, and a name without an extension gives Unknown.
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".osu":
                    return FileType.Fenvivik;
                case ".osz":
                    return FileType.Osz;
                case ".zip":
                    return FileType.Zip;
                case ".osr":
                    return FileType.Osr;
                case ".osk":
                    return FileType.Osk;
                case ".mp3":
                case ".ogg":
                case ".wav":
                    return FileType.Audio;
                case ".tmp":
                case ".part":
                    return FileType.Temporary;
                default:
                    return FileType.Unknown;
            }
        }

        /// <summary>
        /// Uses the platform's separator for both slash kinds.
        /// </summary>
        public static string PathSanitise(string path)
        {
            // "a\b/c" becomes a/b/c on Linux and a\b\c on Windows.
            return path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        }

        public static string WindowsFilenameStrip(string name)
        {
            // A file name may not hold either slash or a colon, so these go along with the other
            // reserved characters.
            return Strip(name, "\\/:*?\"<>|");
        }

        public static string WindowsPathStrip(string path)
        {
            // A path keeps its slashes, but the colon is still removed, so "C:\x" becomes "C\x".
            return Strip(path, ":*?\"<>|");
        }

        private static string Strip(string text, string invalid)
        {
            StringBuilder sb = new StringBuilder(text.Length);
            // Characters below 32, such as tab and newline, are dropped too, whatever the invalid
            // list holds.
            foreach (char c in text)
                if (c >= 32 && invalid.IndexOf(c) < 0)
                    sb.Append(c);
            return sb.ToString();
        }

        public static string AsciiOnly(string text)
        {
            // Every character at or above 128 is dropped, so "café" becomes "caf". Null passes
            // through as null.
            return text == null ? null : new string(text.Where(c => c < 128).ToArray());
        }

        public static string UrlEncodeParam(string text)
        {
            // Null becomes an empty string. EscapeDataString percent-encodes everything outside
            // the unreserved set, so a space becomes %20.
            return Uri.EscapeDataString(text ?? string.Empty);
        }

        /// <summary>
        /// Spaces out a PascalCase name: "HeadToHead" becomes "Head To Head".
        /// </summary>
        public static string FormatEnum(string name)
        {
            StringBuilder sb = new StringBuilder(name.Length + 4);
            for (int i = 0; i < name.Length; i++)
            {
                // A space goes in only where a capital follows a non-capital, so runs of capitals
                // stay together: "HTTPServer" is unchanged and "TagCoop" becomes "Tag Coop".
                if (i > 0 && char.IsUpper(name[i]) && !char.IsUpper(name[i - 1]))
                    sb.Append(' ');
                sb.Append(name[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Deletes a registry key with its subkeys; there is no registry to change off Windows.
        /// </summary>
        public static void RegistryDelete(string key)
        {
            if (!IsWindows)
                return;

            // The text before the first backslash picks the hive and the rest is the subkey. A key
            // with no backslash is taken as a bare hive name with an empty subkey.
            int split = key.IndexOf('\\');
            string hive = split < 0 ? key : key.Substring(0, split);
            string subKey = split < 0 ? string.Empty : key.Substring(split + 1);
            Microsoft.Win32.RegistryKey root;
            switch (hive)
            {
                case "HKEY_CLASSES_ROOT": root = Microsoft.Win32.Registry.ClassesRoot; break;
                case "HKEY_LOCAL_MACHINE": root = Microsoft.Win32.Registry.LocalMachine; break;
                // Any other hive name, HKEY_CURRENT_USER included, falls back to the current
                // user's hive.
                default: root = Microsoft.Win32.Registry.CurrentUser; break;
            }
            // With false as the second argument, a missing subkey is not an error.
            root.DeleteSubKeyTree(subKey, false);
        }

        /// <summary>
        /// Lets every user write to the folder and what it holds.
        /// </summary>
        public static void SetDirectoryPermissions(string path)
        {
            if (IsWindows)
            {
                var security = Directory.GetAccessControl(path);
                var everyone = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null);
                // The rule gives full control to the world SID. The container and object inherit
                // flags pass it on to subfolders and files.
                security.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(everyone, System.Security.AccessControl.FileSystemRights.FullControl,
                    System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl.InheritanceFlags.ObjectInherit,
                    System.Security.AccessControl.PropagationFlags.None, System.Security.AccessControl.AccessControlType.Allow));
                Directory.SetAccessControl(path, security);
                return;
            }

            // Off Windows, no access rules change: only the read-only attribute is cleared on each
            // file below the folder, and the folders themselves are left as they are.
            foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                File.SetAttributes(file, File.GetAttributes(file) & ~FileAttributes.ReadOnly);
        }
    }
}
