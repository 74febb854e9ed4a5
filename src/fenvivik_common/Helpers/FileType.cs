/*
 * The kinds of file that GeneralHelper.GetFileType tells apart by a path's extension.
 */
namespace fenvivik_common.Helpers
{
    public enum FileType
    {
        Unknown,
        Fenvivik,
        Osz,
        Zip,
        Osr,
        Osk,
        Audio,
        Temporary
    }
}
