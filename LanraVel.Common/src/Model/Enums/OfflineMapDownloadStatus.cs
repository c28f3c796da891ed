namespace LanraVel.Common.Model.Enums
{
    /// <summary>
    /// The other spellings name the same states, so a status written under one name is read
    /// under the others.
    /// </summary>
    public enum OfflineMapDownloadStatus
    {
        ReadyForDownload = 0,
        NotDownloaded = ReadyForDownload,
        NOT_AVAILABLE = ReadyForDownload,
        ReadyToDownloadFromServer = ReadyForDownload,
        Downloading = 1,
        DOWNLOADING = Downloading,
        DownloadingZipFromServer = Downloading,
        Started = Downloading,
        DownloadingFailed = 2,
        DOWNLOAD_FAILED = DownloadingFailed,
        ErrorDownloadingFile = DownloadingFailed,
        Unzipping = 3,
        UNZIPING = Unzipping,
        UnzippingFile = Unzipping,
        Importing = Unzipping,
        UnzippingFailed = 4,
        UNZIP_FAILED = UnzippingFailed,
        ErrorUnzippingFile = UnzippingFailed,
        UpToDate = 5,
        AVAILABLE = UpToDate,
        Imported = UpToDate,
        Ready = UpToDate,
        NewVersionAvailable = 6,
        NewVersion = NewVersionAvailable,
        ClientVersionOutdated = NewVersionAvailable,
        /// <summary>
        /// A download or import that was cut off and has to be made again.
        /// </summary>
        DownloadMandatory = 7
    }
}
