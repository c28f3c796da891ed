using System.Globalization;
using Android.Gms.Maps.Model;
using Java.Net;
using Unit.Common.Model.Map.Layers.Tile;
using Unit.Common.Tools.Map;

namespace Unit.Client.Droid.Maps.Tile
{
    /// <summary>
    /// Tiles of a WMTS (x/y/z) layer: the layer's BaseUrl is the template, {1} x, {2} y and {3}
    /// zoom, with an empty {0}. A layer without a BaseUrl has no tiles.
    /// </summary>
    public class WmtsTileProvider : UrlTileProvider
    {
        private readonly string _urlTemplate;

        public WmtsTileProvider(ITileLayer tileLayer) : base(WmsTileUrlProvider.DefaultTileSize, WmsTileUrlProvider.DefaultTileSize)
        {
            _urlTemplate = (tileLayer as ITileWmsLayer)?.BaseUrl;
        }

        public override URL GetTileUrl(int x, int y, int zoom)
        {
            if (string.IsNullOrEmpty(_urlTemplate))
            {
                return null;
            }

            return new URL(string.Format(CultureInfo.InvariantCulture, _urlTemplate, string.Empty, x, y, zoom));
        }
    }
}
