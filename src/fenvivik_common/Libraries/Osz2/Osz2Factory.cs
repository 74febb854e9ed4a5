/*
 * Caches one MapPackage per path, compared case-insensitively and without normalisation, under a
 * lock on the map. TryOpen returns the cached package or builds one. It returns null when the file
 * is missing and creation is not requested, or when reading fails.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace fenvivik_common.Libraries.Osz2
{
    /// <summary>
    /// Keeps one open package per path.
    /// </summary>
    public static class Osz2Factory
    {
        static readonly Dictionary<string, MapPackage> open = new Dictionary<string, MapPackage>(StringComparer.OrdinalIgnoreCase);

        public static MapPackage TryOpen(string path) => TryOpen(path, false, false);

        public static MapPackage TryOpen(string path, bool createIfMissing, bool unused)
        {
            lock (open)
            {
                if (open.TryGetValue(path, out MapPackage p))
                    return p;
                if (!createIfMissing && !File.Exists(path))
                    return null;
                try
                {
                    // With createIfMissing set and no file, the package starts empty and the cache
                    // holds it.
                    return open[path] = new MapPackage(path);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public static void CloseMapPackage(MapPackage package)
        {
            if (package == null) return;
            lock (open)
                open.Remove(package.Path);
        }

        public static void CloseAll()
        {
            lock (open)
                open.Clear();
        }
    }
}
