/*
 * Refit calls for media and zip transfers. Arguments marked [Body] are sent as the JSON body. The
 * other arguments, such as density, os, ids and part sizes, become query parameters.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.FormData.History;
using LanraVel.Common.Model.Media;
using LanraVel.Common.Tools.Files;
using Refit;

namespace LanraVel.Common.WebApi
{
    /// <summary>
    /// Media and zip transfers. Zip parts are the bytes [partIndex * partSize, (partIndex + 1) *
    /// partSize) of the file, sent as a base64 JSON string.
    /// </summary>
    public interface IFileApi
    {
        [Post("/File/GetFormMedias")]
        Task<List<MediaFile>> GetFormMedias([Body] List<Guid> formIds, double density, OsType os);

        [Post("/File/UploadFieldFile")]
        Task UploadFieldFile([Body] FileUpload fileUpload);

        [Post("/File/UploadBackupFile")]
        Task UploadBackupFile([Body] FileUpload fileUpload);

        [Get("/File/GetMissingMediaFiles")]
        Task<List<MediaFile>> GetMissingMediaFiles();

        [Post("/File/DownloadMediaFiles")]
        Task<List<MediaFile>> DownloadMediaFiles([Body] List<Guid> valueIds);

        [Post("/File/DownloadHistoryMediaFiles")]
        Task<List<MediaFile>> DownloadHistoryMediaFiles([Body] List<DownloadHistoryMediaItem> historyMediaItems);

        /// <summary>
        /// For example, partSize 1048576 with partIndex 2 asks for bytes 2097152 to 3145727 of the
        /// package.
        /// </summary>
        [Get("/File/DownloadZipPackagePart")]
        Task<byte[]> DownloadZipPackagePart(Guid packageId, int partIndex, int partSize);

        /// <summary>
        /// Split into parts the same way as packages, but keyed by the map material id.
        /// </summary>
        [Get("/File/DownloadZipOfflineMapMaterialPart")]
        Task<byte[]> DownloadZipOfflineMapMaterialPart(Guid materialId, int partIndex, int partSize);
    }
}
