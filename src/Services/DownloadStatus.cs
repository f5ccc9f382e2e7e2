/*
 * Enumerates the states a download can be in, from Queued through Canceled.
 */
namespace GalriTo.Core.Services;

public enum DownloadStatus
{
    Queued,
    Running,
    Paused,
    Completed,
    Failed,
    Canceled,
}
