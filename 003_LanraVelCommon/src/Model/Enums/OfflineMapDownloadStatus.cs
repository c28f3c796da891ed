namespace LanraVel.Common.Model.Enums
{
    public enum OfflineMapDownloadStatus
    {
        ReadyForDownload = 0,
        Downloading = 1,
        DownloadingFailed = 2,
        Unzipping = 3,
        UnzippingFailed = 4,
        UpToDate = 5,
        NewVersionAvailable = 6
    }
}
