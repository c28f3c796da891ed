namespace LanraVel.Common.Model.Enums
{
    /// <summary>
    /// Values are grouped in tens by phase; a failure is the in-progress value plus one, for
    /// example 10 and 11. The other spellings name the same states, so a state written under one
    /// name is read under the others.
    /// </summary>
    public enum ImportPackageStatus
    {
        ReadyForStart = 0,
        Created = ReadyForStart,
        ToImport = ReadyForStart,
        NewVersionAvailable = 1,
        ImportedToUpdate = NewVersionAvailable,
        RequiredUpdate = NewVersionAvailable,

        DownloadingData = 10,
        Starting = DownloadingData,
        DownloadDataFailed = 11,
        ErrorWhenStarting = DownloadDataFailed,

        ImportingData = 20,
        Preparing = ImportingData,
        ImportDataFailed = 21,
        ErrorWhilePreparing = ImportDataFailed,

        DownloadingMedia = 30,
        Downloading = DownloadingMedia,
        DownloadMediaFailed = 31,
        ErrorWhileImporting = DownloadMediaFailed,

        UnzippingMedia = 32,
        Unziping = UnzippingMedia,
        UnzippingMediaFailed = 33,
        UnzipMediaFailed = UnzippingMediaFailed,
        ErrorWhileUnziping = UnzippingMediaFailed,

        BuildingMiniatures = 34,
        Evaluating = BuildingMiniatures,
        BuildingMiniaturesFailed = 35,
        ErrorWhileEvaluating = BuildingMiniaturesFailed,

        /// <summary>
        /// 999 is kept far above every phase value.
        /// </summary>
        UpToDate = 999,
        Imported = UpToDate,
        Ready = UpToDate
    }
}
