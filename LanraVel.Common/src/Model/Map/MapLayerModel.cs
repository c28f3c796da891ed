using LanraVel.Common.Framework.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Serialization;
using Unit.Common.Model.Map.Layers.Tile;

namespace LanraVel.Common.Model.Map
{
    /// <summary>
    /// Tile layer with its offline packages. It maps a tile x, y and zoom to a file on the device.
    /// </summary>
    public class MapLayerModel : NotifyPropertyChangedBaseModel, ITileWmsLayer, ITileOfflineLayer
    {
        private bool _isSelected;

        /// <summary>
        /// Not serialized by System.Text.Json. Change notifications are on by default for layers.
        /// </summary>
        [JsonIgnore]
        public override bool EnablePropertyChanged { get; set; } = true;

        /// <summary>
        /// Must be filled by device before use of <see cref="MapLayerModel.GetPathToLocalTile(int, int, int)"/>
        /// </summary>
        public static string OfflineMapMaterialsRootPath { get; set; }

        public TileLayerType TileType { get; set; }

        public string LayerName { get; set; }

        /// <summary>
        /// {1}: x
        /// {2}: y
        /// {3}: z
        /// </summary>
        public string BaseUrl { get; set; }

        public string BaseUrlParameters { get; set; }

        public string ImageFormat { get; set; }

        public string ActivatedLayers { get; set; }

        public string Order { get; set; }

        public string Watermark { get; set; }

        public string AppRefererKey
        {
            get { return "Selvedex-Id"; }
        }

        public string AppRefererValue
        {
            get { return "YOUR_APP_REFERER_ID"; }
        }

        public string RefererKeys { get; set; }

        public string RefererValues { get; set; }

        /// <summary>
        /// Is current offline map selected for sync?
        /// Set the correct value only on the detail page (anywhere else IsSelected is true) because of the version control
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                Set(ref _isSelected, value);
            }
        }

        #region Offline tile converter (x, y, zoom => local path to tile)


        /// <summary>
        /// when v2.20, we replace 'One package one layer to can has N offline package, 1 by province
        /// </summary>
        [Obsolete("Since v2.20, use OfflineMapPackagesModel")]
        public OfflineMapPackageModel OfflineMapPackageModel { get; set; }

        /// <summary>
        /// 0..n offline map packages by layer (i.e more 1 offline package by province)
        /// </summary>
        public List<OfflineMapPackageModel> OfflineMapPackagesModel { get; set; } = new List<OfflineMapPackageModel>();

        /// <summary>
        /// Keys and values are ';'-separated lists with the same count. For example, "a;b" with
        /// "1;2" is valid, but "a;b" with "1" is not. Blank input returns false.
        /// </summary>
        public bool HasValidReferrers()
		{
			if (string.IsNullOrWhiteSpace(RefererKeys) || string.IsNullOrWhiteSpace(RefererValues))
				return false;

			return RefererKeys.Split(';').Length == RefererValues.Split(';').Length;
		}

		/// <summary>
		/// Return the path to local tile image, or null if tile is missing
		/// </summary>
		/// <exception cref="NotSupportedException">if <see cref="OfflineMapMaterialsRootPath"/> is not filled</exception>
		public string GetPathToLocalTile(int x, int y, int z)
        {
            // A static root shared by all layers, set once by the device.
            if (string.IsNullOrEmpty(OfflineMapMaterialsRootPath))
                throw new NotSupportedException($"{nameof(OfflineMapMaterialsRootPath)} must be set");

            if (OfflineMapPackagesModel == null) return null;

            // The materials of all packages are searched together, and the first downloaded one
            // covering the tile is used.
            List<OfflineMapMaterialModel> materials = OfflineMapPackagesModel.SelectMany(p => p.OfflineMapMaterials).ToList();
			OfflineMapMaterialModel localMapMaterial = GetOfflineMapMaterialFor(materials, x, y, z);
            if (localMapMaterial == null) return null;

            // First throws if no package matches the material's OfflineMapPackageId.
            OfflineMapPackageModel offlineMapPackageModel = OfflineMapPackagesModel.Where(p => p.Id == localMapMaterial.OfflineMapPackageId).First();

            // The path is root/packageId/z/x/y.ext. For example, z 12, x 2140, y 1434 as png gives
            // .../12/2140/1434.png. Invariant culture keeps the digits plain.
            var tilePath = Path.Combine(OfflineMapMaterialsRootPath, offlineMapPackageModel.Id.ToString(), z.ToString(CultureInfo.InvariantCulture), x.ToString(CultureInfo.InvariantCulture), $"{y}.{offlineMapPackageModel.GetFileExtension()}");

            return tilePath;
        }

        public OfflineMapMaterialModel GetOfflineMapMaterialFor(List<OfflineMapMaterialModel> materials, int x, int y, int z)
        {
            // The range bounds are inclusive on both ends. Materials not downloaded are skipped.
            foreach (var mapMaterial in materials.Where(m => m.Z == z))
            {
                if (mapMaterial.IsDownloaded &&
                     mapMaterial.TileStartX <= x && mapMaterial.TileEndX >= x &&
                     mapMaterial.TileStartY <= y && mapMaterial.TileEndY >= y)
                {
                    return mapMaterial;
                }
            }

            return null;
        }
        #endregion Offline tile converter (x, y, zoom => local path to tile)
    }
}
