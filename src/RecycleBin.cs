using fenvivik_common.Helpers;

/// <summary>
/// Removes a file without asking; there is no recycle bin to keep it in here.
/// </summary>
internal static class RecycleBin
{
    internal static void SendSilent(string path)
    {
        GeneralHelper.FileDelete(path);
    }
}
