/// <summary>
/// Stage of a download: waiting, in progress, finished or failed.
/// </summary>
internal enum DownloadStatus
{
    Waiting,
    Downloading,
    Completed,
    Failed
}
