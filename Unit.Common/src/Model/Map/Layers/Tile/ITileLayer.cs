/*
 * Describes tile layers: a shared identity, type and stacking order, a WMS variant with its server
 * address, parameters, layers and image format, and an offline variant that maps tile x, y, z to a
 * local path.
 */
using System;

namespace Unit.Common.Model.Map.Layers.Tile
{
    public interface ITileLayer
    {
        Guid Id { get; }
        string LayerName { get; }
        TileLayerType TileType { get; }
        /// <summary>
        /// Overlays are stacked by this value.
        /// </summary>
        string Order { get; }
    }

    public interface ITileWmsLayer : ITileLayer
    {
        string BaseUrl { get; }
        /// <summary>
        /// Comma-separated name=value pairs.
        /// </summary>
        string BaseUrlParameters { get; }
        string ActivatedLayers { get; }
        string ImageFormat { get; }
    }

    public interface ITileOfflineLayer : ITileLayer
    {
        string GetPathToLocalTile(int x, int y, int z);
    }
}
