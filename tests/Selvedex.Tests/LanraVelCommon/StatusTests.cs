/*
 * Pins how the models read the statuses that the imports write: the import package's processing,
 * error and imported flags for each state; whether an offline material's status lets a layer serve
 * a local tile path; and how DeviceModel.PreserveLocalData carries local download statuses onto a
 * server copy. Statuses go in under one spelling (AVAILABLE, DOWNLOAD_FAILED) and are expected
 * back under the other (Imported, ErrorDownloadingFile). A change of package version changes the
 * mapping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LanraVel.Common.Model.DataImport;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.Map;
using LanraVel.Common.Model.User;
using Xunit;

namespace Selvedex.Tests.LanraVelCommon
{
    /// <summary>
    /// Statuses written by the import managers under one spelling and read by the models under
    /// the other.
    /// </summary>
    public class StatusTests
    {
        /// <summary>
        /// Each row gives the state, then the expected IsProcessing, IsInError and IsImported.
        /// Downloading and Evaluating count as both processing and imported, ErrorWhileUnziping as
        /// both error and imported, and Created and ImportedToUpdate as none of the three.
        /// </summary>
        [Theory]
        [InlineData(ImportPackageStatus.Created, false, false, false)]
        [InlineData(ImportPackageStatus.ImportedToUpdate, false, false, false)]
        [InlineData(ImportPackageStatus.Starting, true, false, false)]
        [InlineData(ImportPackageStatus.Downloading, true, false, true)]
        [InlineData(ImportPackageStatus.Evaluating, true, false, true)]
        [InlineData(ImportPackageStatus.ErrorWhenStarting, false, true, false)]
        [InlineData(ImportPackageStatus.ErrorWhileUnziping, false, true, true)]
        [InlineData(ImportPackageStatus.Imported, false, false, true)]
        public void Import_package_lifecycle_states_read_as_processing_error_or_imported(ImportPackageStatus state, bool processing, bool error, bool imported)
        {
            var package = new ImportPackageModel { State = state };

            Assert.Equal(processing, package.IsProcessing);
            Assert.Equal(error, package.IsInError);
            Assert.Equal(imported, package.IsImported);
        }

        [Fact]
        public void Offline_tiles_are_served_only_from_materials_the_import_marked_available()
        {
            // The format "image/png" gives the ".png" extension of the expected tile file.
            var package = new OfflineMapPackageModel { TileFormat = "image/png" };
            // Covers zoom 12, columns 2140 to 2141 and row 1434 only; x 2141 is expected inside
            // the range and 2142 outside it.
            var material = new OfflineMapMaterialModel
            {
                OfflineMapPackageId = package.Id, Z = 12, TileStartX = 2140, TileEndX = 2141, TileStartY = 1434, TileEndY = 1434
            };
            package.OfflineMapMaterials.Add(material);
            var layer = new MapLayerModel { OfflineMapPackagesModel = new List<OfflineMapPackageModel> { package } };
            // The root path is static and shared by every MapLayerModel, so it is set before any
            // path is asked for.
            MapLayerModel.OfflineMapMaterialsRootPath = Path.Combine(Path.GetTempPath(), "OfflineMaps");

            material.DownloadStatus = OfflineMapDownloadStatus.AVAILABLE;
            // Expected layout: root, package Id, zoom, x, then y with the extension, here
            // .../12/2141/1434.png.
            Assert.Equal(Path.Combine(MapLayerModel.OfflineMapMaterialsRootPath, package.Id.ToString(), "12", "2141", "1434.png"),
                layer.GetPathToLocalTile(2141, 1434, 12));
            Assert.Null(layer.GetPathToLocalTile(2142, 1434, 12));

            // Same tile range but an error status: no path comes back, so a tile is served only
            // while the material reads as available.
            material.DownloadStatus = OfflineMapDownloadStatus.UNZIP_FAILED;
            Assert.True(material.IsInError);
            Assert.Null(layer.GetPathToLocalTile(2141, 1434, 12));

            material.DownloadStatus = OfflineMapDownloadStatus.DOWNLOADING;
            Assert.True(material.IsProcessing);
        }

        [Fact]
        public void New_package_version_turns_an_imported_material_into_new_version_and_any_other_into_not_downloaded()
        {
            // Builds a device with one layer, one package and one material per status. The Ids are
            // fixed, so the server copy and the local copy match up by Id. The materials get Ids
            // 1, 2 and so on, in the order of the statuses.
            DeviceModel Device(short version, params OfflineMapDownloadStatus[] statuses)
            {
                var package = new OfflineMapPackageModel { Id = new Guid("11111111-1111-1111-1111-111111111111"), Version = version };
                for (var i = 0; i < statuses.Length; i++)
                    package.OfflineMapMaterials.Add(new OfflineMapMaterialModel { Id = new Guid(i + 1, 0, 0, new byte[8]), DownloadStatus = statuses[i] });
                var layer = new MapLayerModel { Id = new Guid("22222222-2222-2222-2222-222222222222"), OfflineMapPackagesModel = new List<OfflineMapPackageModel> { package } };
                return new DeviceModel { User = new UserModel(), MapLayers = new List<MapLayerModel> { layer } };
            }
            // The local device holds what was downloaded: the first material is available, the
            // second failed.
            var local = Device(1, OfflineMapDownloadStatus.AVAILABLE, OfflineMapDownloadStatus.DOWNLOAD_FAILED);

            var sameVersion = Device(1, OfflineMapDownloadStatus.ReadyForDownload, OfflineMapDownloadStatus.ReadyForDownload);
            // The server copies arrive with every material ReadyForDownload; PreserveLocalData
            // takes the statuses over from the local device.
            sameVersion.PreserveLocalData(local);
            var newVersion = Device(2, OfflineMapDownloadStatus.ReadyForDownload, OfflineMapDownloadStatus.ReadyForDownload);
            newVersion.PreserveLocalData(local);

            var kept = sameVersion.MapLayers[0].OfflineMapPackagesModel[0].OfflineMapMaterials;
            // At the same version 1 the statuses are kept under their other names: AVAILABLE reads
            // as Imported, DOWNLOAD_FAILED as ErrorDownloadingFile.
            Assert.Equal(OfflineMapDownloadStatus.Imported, kept[0].DownloadStatus);
            Assert.Equal(OfflineMapDownloadStatus.ErrorDownloadingFile, kept[1].DownloadStatus);
            var updated = newVersion.MapLayers[0].OfflineMapPackagesModel[0].OfflineMapMaterials;
            // At version 2 against local version 1, the downloaded material becomes NewVersion yet
            // still counts as downloaded, while the failed one starts over as NOT_AVAILABLE.
            Assert.Equal(OfflineMapDownloadStatus.NewVersion, updated[0].DownloadStatus);
            Assert.True(updated[0].IsDownloaded);
            Assert.Equal(OfflineMapDownloadStatus.NOT_AVAILABLE, updated[1].DownloadStatus);
        }
    }
}
