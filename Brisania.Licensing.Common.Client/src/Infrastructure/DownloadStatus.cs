/*
 * Names the outcomes a product version download can report, from error to completion.
 */
namespace Brisania.Licensing.Common.Client.Infrastructure
{
    public enum DownloadStatus
    {
        Error,
        NewVersionDownloaded,
        NoNewVersionAvailable,
        NewerVersionAlreadyInstalled,
        VersionNotFound,
        Completed
    }
}
