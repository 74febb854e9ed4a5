namespace fenvivik_common.Updater
{
    /// <summary>
    /// One file of an update: its path below the game folder, hash, size and downloaded bytes.
    /// </summary>
    public class pDownloadProgressData
    {
        public string filename;
        public string hash;
        public long filesize;
        public long downloaded;
    }
}
