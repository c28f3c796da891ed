/*
 * Holds a device's settings: native and offline map layers, photo and map item limits, culture,
 * logging and authorization status, an optional map envelope, debug flags and the linked user.
 * PreserveLocalData merges a locally stored copy into this instance, keeping the device's own
 * settings and user fallback, and carrying over each layer's selection and each offline map
 * material's download status, matching layers, packages and materials by Id.
 */
using LanraVel.Common.Framework.Model;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.Map;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Unit.Common.Model.Map.Layers.Tile;
using Unit.Common.Model.Map.MapObjects;

namespace LanraVel.Common.Model.User
{
    public class DeviceModel : BaseModel
    {
        public string UniqueDeviceIdentifier { get; set; }

        public Guid UserId { get; set; }

        public TileLayerType SelectedNativeMapLayer { get; set; } = TileLayerType.OSM;

        public List<MapLayerModel> MapLayers { get; set; } = new List<MapLayerModel>();

        public int PhotoQualityVl { get; set; } = 70;

        public int PhotoMaxWidth { get; set; } = 1900;

        public int MapItemsCount { get; set; } = 250;

        public string CultureName { get; set; }

        /// <summary>
        /// Built on each read from CultureName, so "fr-CH" gives "fr"; null when CultureName is
        /// null, and an unknown culture name makes the CultureInfo constructor throw.
        /// </summary>
        public string TwoLettersLanguageCd { get => CultureName != null ? new CultureInfo(CultureName).TwoLetterISOLanguageName : null; }

        public Guid? AppCenterInstallId { get; set; }

        public bool UploadServerMissingFiles { get; set; }

        public AppLogLevel LogAppVl { get; set; }

        public AuthorizationStatus Status { get; set; }

        public bool UploadBackup { get; set; }

        public double? EnvelopeMinX { get; set; }

        public double? EnvelopeMaxX { get; set; }

        public double? EnvelopeMinY { get; set; }

        public double? EnvelopeMaxY { get; set; }

        public bool UseExternalStorage { get; set; }

        public bool SavePhotoToAlbum { get; set; }

        public bool AddDatetimeStampToPhoto { get; set; }

        public bool HasEnvelope
        {
            // True only when all four bounds are set; a partly filled envelope counts as no
            // envelope.
            get { return EnvelopeMaxX != null && EnvelopeMaxY != null && EnvelopeMinX != null && EnvelopeMinY != null; }
        }

        public bool DebugUi { get; set; }

        public bool DebugAllFields { get; set; }

        public UserModel User { get; set; }

        /// <summary>
        /// Call on the instance to keep, passing the stored copy; localVersion, its User and its
        /// MapLayers must be non-null or a NullReferenceException follows.
        /// </summary>
        public void PreserveLocalData(DeviceModel localVersion)
        {
            EnvelopeMinX = localVersion.EnvelopeMinX;
            EnvelopeMaxX = localVersion.EnvelopeMaxX;
            EnvelopeMinY = localVersion.EnvelopeMinY;
            EnvelopeMaxY = localVersion.EnvelopeMaxY;
            PhotoQualityVl = localVersion.PhotoQualityVl;
            PhotoMaxWidth = localVersion.PhotoMaxWidth;
            MapItemsCount = localVersion.MapItemsCount;
            SelectedNativeMapLayer = localVersion.SelectedNativeMapLayer;
            UseExternalStorage = localVersion.UseExternalStorage;
            SavePhotoToAlbum = localVersion.SavePhotoToAlbum;
            AddDatetimeStampToPhoto = localVersion.AddDatetimeStampToPhoto;
            DebugUi = localVersion.DebugUi;
            DebugAllFields = localVersion.DebugAllFields;
            UniqueDeviceIdentifier = localVersion.UniqueDeviceIdentifier;
            CultureName = localVersion.CultureName;
            
            // A missing user or one with an empty id is replaced by the local one, so the next
            // line can read User.
            if (User == null || User.Id == Guid.Empty)
            {
                User = localVersion.User;
            }
            // Label mode always comes from the local user, even when the received user was kept.
            User.MapLabelMode = localVersion.User.MapLabelMode;

            //Offline map materials
            foreach (MapLayerModel wms in MapLayers)
            {
                //Find 'same' wms
                var localWms = localVersion.MapLayers.Find(w => w.Id == wms.Id);

                // Layers with no local counterpart keep their received selection and download
                // states.
                if (localWms != null)
                {
                    wms.IsSelected = localWms.IsSelected;

                    //Compare offline map materials to find a 'DownloadState' for updated map materials
                    foreach (OfflineMapPackageModel package in wms.OfflineMapPackagesModel)
                    {
                        // A null local package list skips the layer, but two local packages with
                        // the same Id make SingleOrDefault throw.
                        var localPackage = localWms.OfflineMapPackagesModel?.SingleOrDefault(w => w.Id == package.Id);

                        if (localPackage != null)
                        {
                            foreach (var mapMaterial in package.OfflineMapMaterials)
                            {
                                var localMapMaterial = localPackage.OfflineMapMaterials.SingleOrDefault(m => m.Id == mapMaterial.Id);

                                //Copy 'Downloaded' status, except if new package has new version (to force a new k2 compare & possibly download at map page opening)
                                if (localMapMaterial != null)
                                {
                                    // Equal versions copy the local status as is. On a version
                                    // change, an UpToDate material becomes NewVersionAvailable and
                                    // so still counts as downloaded; any other local status,
                                    // failed or in progress included, resets to NotDownloaded.
                                    if (package.Version == localPackage.Version)
                                        mapMaterial.DownloadStatus = localMapMaterial.DownloadStatus;
                                    else
                                        //If updated file should be downloaded we set it is Downloaded to 'NewVersionAvailable' instead of UpToDate
                                        mapMaterial.DownloadStatus =
                                            localMapMaterial.DownloadStatus == OfflineMapDownloadStatus.UpToDate ?
                                            OfflineMapDownloadStatus.NewVersionAvailable : OfflineMapDownloadStatus.NotDownloaded;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
