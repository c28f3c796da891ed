using System.IO;
using Android.Gms.Maps.Model;
using Unit.Common.Model.Map.Layers.Tile;
using Unit.Common.Tools.Map;

namespace Unit.Client.Droid.Maps.Tile
{
    /// <summary>
    /// Tiles of an offline map: the file the layer names for each tile, or no tile where the
    /// downloaded packages have none.
    /// </summary>
    public class OfflineTileProvider : Java.Lang.Object, ITileProvider
    {
        private readonly ITileOfflineLayer _tileLayer;

        public OfflineTileProvider(ITileOfflineLayer tileLayer)
        {
            _tileLayer = tileLayer;
        }

        public Android.Gms.Maps.Model.Tile GetTile(int x, int y, int zoom)
        {
            var path = _tileLayer.GetPathToLocalTile(x, y, zoom);
            if (path == null || !File.Exists(path))
            {
                return TileProvider.NoTile;
            }

            return new Android.Gms.Maps.Model.Tile(WmsTileUrlProvider.DefaultTileSize, WmsTileUrlProvider.DefaultTileSize, File.ReadAllBytes(path));
        }
    }
}
