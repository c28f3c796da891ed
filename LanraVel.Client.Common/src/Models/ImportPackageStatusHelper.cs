/*
 * Maps an import package status to display text from the resource strings. The text labels a
 * package's progress through the data download, import, media download, unzip and miniature steps,
 * or names the step that failed.
 */
using System;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.FormDefinition.Metadata;

namespace LanraVel.Client.Common.Models
{
    public static class ImportPackageStatusHelper
    {
        /// <summary>
        /// A null status is read as the enum's zero value through GetValueOrDefault, so it gets
        /// whichever label that value maps to, or throws if no case matches it. Created and Ready
        /// use the ReadyForDownload and PackageUpToDate resources rather than the
        /// ImportPackageStatus_ ones.
        /// </summary>
        public static string GetStatusResString(ImportPackageStatus? state)
        {
            switch (state.GetValueOrDefault())
            {
                case ImportPackageStatus.Created:
                    return Resources.ResStrings.ReadyForDownload;
                case ImportPackageStatus.DownloadingData:
                    return Resources.ResStrings.ImportPackageStatus_DownloadingData;
                case ImportPackageStatus.ImportingData:
                    return Resources.ResStrings.ImportPackageStatus_ImportingData;
                case ImportPackageStatus.DownloadingMedia:
                    return Resources.ResStrings.ImportPackageStatus_DownloadingMedia;
                case ImportPackageStatus.UnzippingMedia:
                    return Resources.ResStrings.ImportPackageStatus_UnzippingMedia;
                case ImportPackageStatus.BuildingMiniatures:
                    return Resources.ResStrings.ImportPackageStatus_BuildingMiniatures;
                case ImportPackageStatus.Ready:
                    return Resources.ResStrings.PackageUpToDate;
                case ImportPackageStatus.RequiredUpdate:
                    return Resources.ResStrings.NewVersionAvailableOnServer;
                case ImportPackageStatus.DownloadDataFailed:
                    return Resources.ResStrings.ImportPackageStatus_DownloadDataFailed;
                case ImportPackageStatus.ImportDataFailed:
                    return Resources.ResStrings.ImportPackageStatus_ImportDataFailed;
                case ImportPackageStatus.DownloadMediaFailed:
                    return Resources.ResStrings.ImportPackageStatus_DownloadMediaFailed;
                case ImportPackageStatus.UnzipMediaFailed:
                    return Resources.ResStrings.ImportPackageStatus_UnzipMediaFailed;
                case ImportPackageStatus.BuildingMiniaturesFailed:
                    return Resources.ResStrings.ImportPackageStatus_BuildingMiniaturesFailed;
                default:
                    // Any value without a case, such as an integer cast to the enum, throws
                    // ArgumentOutOfRangeException instead of returning a fallback label.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
