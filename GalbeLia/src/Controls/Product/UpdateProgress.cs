namespace GalbeLia.Controls.Product {
    /// <summary>
    /// UpdateFileError sits between UpdateFilesStart and UpdateFilesEnd in declaration order.
    /// </summary>
    public enum UpdateProgress {
        DownloadStart,
        DownloadEnd,
        BackupStart,
        BackupEnd,
        UpdateFilesStart,
        UpdateFileError,
        UpdateFilesEnd
    }
}
