using System;

namespace Unit.Common.Model.Map.Layers.Tile
{
    /// <summary>
    /// Native1 to Native4 are the device map's own base maps (plan, satellite, hybrid, relief).
    /// </summary>
    public enum TileLayerType
    {
        None = 0,
        UndefinedTileLayer,
        Google,
        OSM,
        Native1,
        Native2,
        Native3,
        Native4,
        WmsTile,
        WmtsTile,
        OfflineTile,
        // The offline map packages' tiles: the menu lists them under this name, the map draws
        // them as offline tiles.
        Geopackage = OfflineTile,
        DataBaseLayer = 12,
        UrlExplorable
    }

    public static class TileLayerTypeExtensions
    {
        public static bool IsNative(this TileLayerType tileLayerType)
        {
            return tileLayerType >= TileLayerType.Native1 && tileLayerType <= TileLayerType.Native4;
        }

        /// <summary>
        /// A fixed Id per type, so a base map keeps the same layer Id between sessions.
        /// </summary>
        public static Guid ToGuid(this TileLayerType tileLayerType)
        {
            return new Guid((int)tileLayerType, 0, 0, new byte[8]);
        }
    }
}
