/*
 * Lets Google Maps fetch a WMS layer's tiles by URL. The base class gets the shared default tile
 * size, and WmsTileUrlProvider turns each x, y, zoom request into a GetMap address.
 */
using Android.Gms.Maps.Model;
using Java.Net;
using Unit.Common.Model.Map.Layers.Tile;
using Unit.Common.Tools.Map;

namespace Unit.Client.Droid.Maps.Tile
{
    /// <summary>
    /// Tiles of a WMS layer: each tile's GetMap URL comes from WmsTileUrlProvider.
    /// </summary>
    public class WmsTileProvider : UrlTileProvider
    {
        private readonly WmsTileUrlProvider _wmsTileUrlProvider;

        public WmsTileProvider(ITileWmsLayer tileLayer) : base(WmsTileUrlProvider.DefaultTileSize, WmsTileUrlProvider.DefaultTileSize)
        {
            _wmsTileUrlProvider = new WmsTileUrlProvider(tileLayer);
        }

        public override URL GetTileUrl(int x, int y, int zoom)
        {
            return new URL(_wmsTileUrlProvider.GetMapUri(x, y, zoom).AbsoluteUri);
        }
    }
}
