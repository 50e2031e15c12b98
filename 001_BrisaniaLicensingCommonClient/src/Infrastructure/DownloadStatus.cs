namespace Brisania.Licensing.Common.Client.Infrastructure
{
    public enum DownloadStatus
    {
        NewVersionDownloaded,
        NoNewVersionAvailable,
        NewerVersionAlreadyInstalled,
        VersionNotFound,
        Completed,
        Error
    }
}
