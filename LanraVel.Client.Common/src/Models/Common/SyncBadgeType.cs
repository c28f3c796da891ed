namespace LanraVel.Client.Common.Models.Common
{
    /// <summary>
    /// defines types of synchronisation badges seen on MainPage
    /// </summary>
    public enum SyncBadgeType
    {
        /// <summary>
        /// One badge for each direction and kind of sync transfer.
        /// </summary>
        DataDownload,
        DataUpload,
        FileUpload,
        FileDownload
    }
}
