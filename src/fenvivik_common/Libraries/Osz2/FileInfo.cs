/*
 * Per-file entry of a map package: name, byte length and times.
 */
using System;

namespace fenvivik_common.Libraries.Osz2
{
    public sealed class FileInfo
    {
        public string Filename;
        public int Length;
        public DateTime CreationTime;
        public DateTime ModifiedTime;
    }
}
