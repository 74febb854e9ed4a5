using System.IO;

namespace fenvivik_common.Helpers
{
    /// <summary>
    /// Downloads to a file: the data goes to "filename.part", which replaces the file once the
    /// download has finished.
    /// </summary>
    public class pFileWebRequest : pWebRequest
    {
        public readonly string Filename;

        public pFileWebRequest(string filename, string url) : base(url)
        {
            Filename = filename;
        }

        private string PartFilename => Filename + ".part";

        protected override Stream OpenOutput()
        {
            string directory = Path.GetDirectoryName(Path.GetFullPath(Filename));
            Directory.CreateDirectory(directory);
            return File.Create(PartFilename);
        }

        protected override void Complete(Stream output)
        {
            output.Dispose();
            GeneralHelper.FileDelete(Filename);
            File.Move(PartFilename, Filename);
        }

        protected override void Discard()
        {
            GeneralHelper.FileDelete(PartFilename);
        }
    }
}
