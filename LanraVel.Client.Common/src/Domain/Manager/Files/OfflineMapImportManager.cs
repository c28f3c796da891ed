/*
 * Downloads offline map materials as zip archives fetched in fixed-size parts, extracts them under
 * the offline directory, and deletes them per zoom level. DownloadCompletePackage runs
 * DownloadMapMaterial over a package's materials one at a time and shows one toast based on the
 * collected errors. Each status change is pushed to the caller's callback, and the final status is
 * persisted through UserManager.
 */
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.Map;
using LanraVel.Common.WebApi;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Client.Common.Tools.Messages;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Services;
using LanraVel.Client.Common.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace LanraVel.Client.Common.Domain.Manager.Files;

public class OfflineMapImportManager : SingletonBase<OfflineMapImportManager>, ISingletonManageable

{
    /// <summary>
    /// Resolved from the IoC container when the singleton is created; it supplies the offline
    /// directory path, the zip file stream and extraction.
    /// </summary>
    readonly IFileAccessService _fileAccessService = IoCHelper.Instance.GetInstance<IFileAccessService>();

    #region Public methode

    public async Task DownloadCompletePackage(OfflineMapPackageModel package, Action<OfflineMapMaterialModel, ChangeState> mapMaterialStatusChanged)
    {
        var errorMessage = string.Empty;

        // Materials download one after another; errorMessage keeps only the last failure's
        // message, so one failure among successes still shows the failure toast.
        foreach (var mapMaterial in package.OfflineMapMaterials)
        {
            mapMaterial.EnablePropertyChanged = true;
            var message = await DownloadMapMaterial(package, mapMaterial, mapMaterialStatusChanged);
            if(message != null) {
                errorMessage = message;
            }
        }

        if (string.IsNullOrEmpty(errorMessage))
        {
            await HudHelper.Instance.Toast(string.Format(ResStrings.OfflineMaps_DownloadSucceeded_Lbl, package.GetName(UserManager.Instance.MyDevice.TwoLettersLanguageCd)));
        }
        else
        {
            await HudHelper.Instance.Toast(string.Format(ResStrings.OfflineMaps_DownloadFailed_Lbl, package.GetName(UserManager.Instance.MyDevice.TwoLettersLanguageCd)));
        }
    }

    /// <summary>
    /// Returns null on success, or the exception message on failure (also left in
    /// mapMaterial.ErrorMessage); exceptions are caught here rather than passed on.
    /// </summary>
    public async Task<string> DownloadMapMaterial(OfflineMapPackageModel mapPackage, OfflineMapMaterialModel mapMaterial, Action<OfflineMapMaterialModel, ChangeState> statusChanged)
    {
        var zipFilename = $"{mapMaterial.Id}.zip";
        try
        {
            MessageHelper.ApplicationMessageHelper.SendKeepAppAlive(true);
            mapMaterial.DownloadStatus = OfflineMapDownloadStatus.DOWNLOADING;
            statusChanged?.Invoke(mapMaterial, ChangeState.Update);

            using (var zipFile = _fileAccessService.CreateFileStreamAsync(_fileAccessService.OfflineDirectoryPath, zipFilename))
            {
                var retry = 0;
                // Part count is the size divided by 30,000,000, rounded up, with a minimum of 1:
                // 75,000,000 bytes gives 2 by integer division, 2.5 minus 2 is 0.5, so 3 parts;
                // 60,000,000 gives exactly 2; 0 gives 1.
                var nbParts = (int)Math.Max(mapMaterial.ZipFileSize / 30000000L, 1L);
                if (mapMaterial.ZipFileSize / 3e+07 - nbParts > 0)
                {
                    nbParts++;
                }
                mapMaterial.ZipFileDownloadParts = nbParts;
                mapMaterial.ZipFileDownloadingIndex = 0;
                while (mapMaterial.ZipFileDownloadingIndex < nbParts)
                {
                    try
                    {
                        var bytesToWrite = await ApiService.GetFor<IFileApi>().DownloadZipOfflineMapMaterialPart(mapMaterial.Id, mapMaterial.ZipFileDownloadingIndex, 30000000);

                        // Each part is appended at the end of the stream, so parts must be written
                        // in index order.
                        zipFile.Seek(0, SeekOrigin.End);
                        await zipFile.WriteAsync(bytesToWrite, 0, bytesToWrite.Length);
                        statusChanged?.Invoke(mapMaterial, ChangeState.Update);
                        retry = 0;
                    }
                    catch (Exception)
                    {
                        // retry counts consecutive failures and resets after each written part, so
                        // one part is tried at most six times before the whole download fails.
                        if (++retry > 5)
                        {
                            mapMaterial.DownloadStatus = OfflineMapDownloadStatus.DOWNLOAD_FAILED;
                            throw;
                        }
                        // This cancels the increment below, so the same part index is requested
                        // again.
                        mapMaterial.ZipFileDownloadingIndex--;
                    }
                    mapMaterial.ZipFileDownloadingIndex++;
                }
            }
            try
            {
                // The using block has already closed the zip stream before extraction starts.
                mapMaterial.DownloadStatus = OfflineMapDownloadStatus.UNZIPING;
                statusChanged?.Invoke(mapMaterial, ChangeState.Update);

                var directoryPath = Path.Combine(_fileAccessService.OfflineDirectoryPath, mapMaterial.OfflineMapPackageId.ToString(), mapMaterial.Z.ToString());
                var zipFile = Path.Combine(_fileAccessService.OfflineDirectoryPath, zipFilename);

                // Extracts into the package's folder under the offline directory; the zip is
                // deleted only after extraction succeeds.
                _fileAccessService.Unzip(zipFile, Path.Combine(_fileAccessService.OfflineDirectoryPath, mapMaterial.OfflineMapPackageId.ToString()));
                mapMaterial.DownloadStatus = OfflineMapDownloadStatus.AVAILABLE;
                statusChanged?.Invoke(mapMaterial, ChangeState.Update);

                File.Delete(zipFile);
            }
            catch (Exception)
            {
                mapMaterial.DownloadStatus = OfflineMapDownloadStatus.UNZIP_FAILED;
                throw;
            }

            mapMaterial.ErrorMessage = null;
            return mapMaterial.ErrorMessage;
        }
        catch (Exception ex)
        {
            // Download and unzip failures both arrive here after their own failed status is set.
            AppCenterManager.Instance.Report(ex, null, nameof(DownloadMapMaterial));
            mapMaterial.ErrorMessage = ex.Message;
            return mapMaterial.ErrorMessage;
        }
        finally
        {
            // Persists the final status, available or failed, for this package and material before
            // keep-alive is released.
            await UserManager.Instance.UpdateMapMaterial(mapPackage.Id, mapMaterial.Id, mapMaterial.DownloadStatus);
            MessageHelper.ApplicationMessageHelper.SendKeepAppAlive(false);
            // The last notification is sent only if one of the device's map layers contains this
            // package.
            var mapLayer = UserManager.Instance.MyDevice.MapLayers.Where(l => l.OfflineMapPackagesModel.Any(p => p.Id == mapPackage.Id)).FirstOrDefault();
            if (mapLayer != null)
            {
                statusChanged?.Invoke(mapMaterial, ChangeState.Update);
            }
        }
    }

    public async Task DeleteMapMaterial(OfflineMapPackageModel mapPackage, int zLevel, Action<OfflineMapMaterialModel, ChangeState> statusChanged)
    {
        // If the folder for this zoom level is missing, the delete is skipped, but the materials
        // are still reset.
        var directoryPath = Path.Combine(_fileAccessService.OfflineDirectoryPath, mapPackage.Id.ToString(), zLevel.ToString());
        if (Directory.Exists(directoryPath))
        {
            DirectoryHelper.Delete(directoryPath);
        }

        // Each material at this zoom level is marked not available, reported with
        // ChangeState.Remove and persisted, even if nothing was on disk.
        foreach (var mapMaterial in mapPackage.OfflineMapMaterials.Where(m => m.Z == zLevel))
        {
            mapMaterial.DownloadStatus = OfflineMapDownloadStatus.NOT_AVAILABLE;
            statusChanged?.Invoke(mapMaterial, ChangeState.Remove);
            await UserManager.Instance.UpdateMapMaterial(mapPackage.Id, mapMaterial.Id, OfflineMapDownloadStatus.NOT_AVAILABLE);
        }
    }

    #endregion
}
