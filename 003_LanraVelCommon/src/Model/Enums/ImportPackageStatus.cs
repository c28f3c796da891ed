namespace LanraVel.Common.Model.Enums
{
    /// <summary>
    /// Values are grouped in tens by phase; a failure is the in-progress value plus one, for
    /// example 10 and 11.
    /// </summary>
    public enum ImportPackageStatus
    {
        ReadyForStart = 0,
        NewVersionAvailable = 1,

        DownloadingData = 10,
        DownloadDataFailed = 11,

        ImportingData = 20,
        ImportDataFailed = 21,

        DownloadingMedia = 30,
        DownloadMediaFailed = 31,

        UnzippingMedia = 32,
        UnzippingMediaFailed = 33,

        BuildingMiniatures = 34,
        BuildingMiniaturesFailed = 35,

        /// <summary>
        /// 999 is kept far above every phase value.
        /// </summary>
        UpToDate = 999
    }
}
