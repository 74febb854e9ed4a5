/*
 * Reads the whole zip into memory when constructed. File entries go into a case-insensitive map
 * with their times, and the entry named metadata is parsed into typed fields. Later edits change
 * only memory until Save rewrites the zip at Path, recomputing the MD5 hashes of files and
 * metadata first. Close and Dispose only take the package out of Osz2Factory's cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;

namespace fenvivik_common.Libraries.Osz2
{
    /// <summary>
    /// A packaged beatmap set: a zip archive of the set's files plus one metadata entry.
    /// </summary>
    public sealed class MapPackage : IDisposable
    {
        const string MetadataEntry = "metadata";
        static readonly string[] videoExtensions = { ".avi", ".flv", ".mp4", ".mkv", ".mpg", ".wmv", ".m4v" };
        static readonly string[] musicExtensions = { ".mp3", ".ogg", ".wav", ".flac" };

        internal readonly string Path;
        readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, FileInfo> infos = new Dictionary<string, FileInfo>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<MapMetaType, string> metadata = new Dictionary<MapMetaType, string>();
        /// <summary>
        /// Taken only through AcquireLock and Unlock, which callers must pair; the package's own
        /// methods never take it.
        /// </summary>
        readonly SemaphoreSlim fileLock = new SemaphoreSlim(1, 1);
        public byte[] hash_body = new byte[16];
        /// <summary>
        /// MD5 digests are 16 bytes; both arrays are replaced whenever UpdateHashes runs.
        /// </summary>
        public byte[] hash_meta = new byte[16];

        internal MapPackage(string path)
        {
            Path = path;
            // A missing file gives an empty package whose hashes keep their initial arrays until
            // Save.
            if (!File.Exists(path))
                return;
            using (ZipFile zip = new ZipFile(path))
            {
                foreach (ZipEntry entry in zip)
                {
                    if (!entry.IsFile) continue;
                    byte[] data;
                    using (Stream s = zip.GetInputStream(entry))
                    using (MemoryStream ms = new MemoryStream())
                    {
                        s.CopyTo(ms);
                        data = ms.ToArray();
                    }
                    // The name must match exactly, since this comparison is case-sensitive.
                    if (entry.Name == MetadataEntry)
                    {
                        foreach (string line in Encoding.UTF8.GetString(data).Split('\n'))
                        {
                            int idx = line.IndexOf(':');
                            // Splits at the first colon, so "Title:A:B" stores "A:B". Lines whose
                            // name is not a MapMetaType name, matched case-sensitively, are
                            // dropped, and values are not trimmed.
                            if (idx > 0 && Enum.TryParse(line.Remove(idx), out MapMetaType t))
                                metadata[t] = line.Substring(idx + 1);
                        }
                        continue;
                    }
                    files[entry.Name] = data;
                    // A zip entry carries only one time, so both times come from it, converted to
                    // UTC.
                    infos[entry.Name] = new FileInfo { Filename = entry.Name, Length = data.Length, CreationTime = entry.DateTime.ToUniversalTime(), ModifiedTime = entry.DateTime.ToUniversalTime() };
                }
            }
            UpdateHashes();
        }

        public string[] MapFiles => files.Keys.Where(f => f.EndsWith(".fenvivik", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".osu", StringComparison.OrdinalIgnoreCase)).ToArray();

        public static bool IsVideoFile(string f) => videoExtensions.Contains(System.IO.Path.GetExtension(f).ToLowerInvariant());

        public static bool IsMusicFile(string f) => musicExtensions.Contains(System.IO.Path.GetExtension(f).ToLowerInvariant());

        public string GetMetadata(MapMetaType type) => metadata.TryGetValue(type, out string v) ? v : null;

        /// <summary>
        /// Null is stored as an empty string, so GetMetadata tells a cleared value ("") from a
        /// missing one (null).
        /// </summary>
        public void AddMetadata(MapMetaType type, string value) => metadata[type] = value ?? string.Empty;

        public bool FileExists(string name) => files.ContainsKey(name);

        /// <summary>
        /// The stream is read-only and wraps the stored array itself, not a copy.
        /// </summary>
        public Stream GetFile(string name) => files.TryGetValue(name, out byte[] d) ? new MemoryStream(d, false) : null;

        public IEnumerable<FileInfo> GetFileInfo() => infos.Values.ToList();

        public void RemoveFile(string name)
        {
            files.Remove(name);
            infos.Remove(name);
        }

        public void AddFile(string name, byte[] data, DateTime created, DateTime modified)
        {
            files[name] = data;
            infos[name] = new FileInfo { Filename = name, Length = data.Length, CreationTime = created, ModifiedTime = modified };
        }

        public void AddDirectory(string dir, bool recursive)
        {
            // The name is the path below dir with '/' separators, e.g. dir "C:\set" and file
            // "C:\set\sb\a.png" give "sb/a.png".
            foreach (string f in Directory.GetFiles(dir, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                AddFile(f.Substring(dir.Length).TrimStart(System.IO.Path.DirectorySeparatorChar).Replace('\\', '/'), File.ReadAllBytes(f), File.GetCreationTimeUtc(f), File.GetLastWriteTimeUtc(f));
        }

        /// <summary>
        /// Waits up to timeout ms (-1 waits forever); the bool argument is not read.
        /// </summary>
        public bool AcquireLock(int timeout, bool unused) => fileLock.Wait(timeout);

        public void Unlock() => fileLock.Release();

        void UpdateHashes()
        {
            using (MD5 md5 = MD5.Create())
            {
                // Sorting by name makes the body hash independent of dictionary order; each file
                // contributes its UTF-8 name bytes followed by its contents.
                hash_body = md5.ComputeHash(files.OrderBy(f => f.Key).SelectMany(f => Encoding.UTF8.GetBytes(f.Key).Concat(f.Value)).ToArray());
                hash_meta = md5.ComputeHash(Encoding.UTF8.GetBytes(MetadataText()));
            }
        }

        /// <summary>
        /// Produces the same "Name:value" lines the constructor parses, joined with '\n'.
        /// </summary>
        string MetadataText() => string.Join("\n", metadata.Select(m => m.Key + ":" + m.Value));

        public void Save() => Save(false);

        public void Save(bool unused)
        {
            UpdateHashes();
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(Path)))
            {
                foreach (KeyValuePair<string, byte[]> f in files)
                {
                    // ZipEntry times are local, so ModifiedTime is converted back. CreationTime is
                    // not stored, so a reload sets both times from this one.
                    zip.PutNextEntry(new ZipEntry(f.Key) { DateTime = infos[f.Key].ModifiedTime.ToLocalTime(), Size = f.Value.Length });
                    zip.Write(f.Value, 0, f.Value.Length);
                }
                byte[] meta = Encoding.UTF8.GetBytes(MetadataText());
                zip.PutNextEntry(new ZipEntry(MetadataEntry) { Size = meta.Length });
                zip.Write(meta, 0, meta.Length);
            }
        }

        /// <summary>
        /// Only the factory entry is removed; the data stays in memory, and a later TryOpen of the
        /// path reads the file again.
        /// </summary>
        public void Close() => Osz2Factory.CloseMapPackage(this);

        public void Dispose() => Close();
    }
}
