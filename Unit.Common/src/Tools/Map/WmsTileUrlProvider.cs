/*
 * Builds WMS GetMap request URIs for map tiles addressed by x, y and zoom, from a configured WMS
 * layer. The constructor reads the layers and image format, plus a comma list of extra base-URL
 * parameters. It pulls version, reference-system name, EPSG code and styles out of that list and
 * keeps the rest. GetMapUri turns the tile into a bounding box in the chosen EPSG, fills the fixed
 * query template, and appends the leftover parameters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Unit.Common.Model.Map;
using Unit.Common.Model.Map.Layers.Tile;

namespace Unit.Common.Tools.Map
{
    public class WmsTileUrlProvider
    {
        public const int DefaultTileSize = 256;
        /// <summary>
        /// {4} fills both WIDTH and HEIGHT, so tiles are square. {8} is the reference-system
        /// parameter name placed before EPSG:{5}.
        /// </summary>
        private const string WmsPostFix = "service=WMS&BBOX={0},{1},{2},{3}&WIDTH={4}&HEIGHT={4}&{8}=EPSG:{5}&request=getmap&Layers={6}&version={7}&FORMAT={9}&styles={10}";

        private string _baseUrl;
        private string _urlParameters;
        private IList<string> _layers;
        private int _tileSizeInPixels = DefaultTileSize;
        private string _imageType;
        private string _version;

        private int _epsg;
        private string _referenceSystemName;
        private string _styles;

        public string Name { get; }

        public WmsTileUrlProvider(ITileWmsLayer mapLayer, int tileSize = DefaultTileSize)
        {
            Name = mapLayer.LayerName;
            _baseUrl = mapLayer.BaseUrl;
            _urlParameters = mapLayer.BaseUrlParameters;
            _layers = mapLayer.ActivatedLayers?.Split(',')?.Select(l => l.Trim())?.ToList() ?? new List<string>();
            _tileSizeInPixels = tileSize;
            _imageType = string.IsNullOrEmpty(mapLayer.ImageFormat) ? "image/png" : mapLayer.ImageFormat;
            // Each lookup removes its entry from _urlParameters. These calls must therefore follow
            // that field's assignment, and GetMapUri later appends only what is left. Absent keys
            // fall back to version 1.3.0, crs and EPSG 3857, and an unparsable epsg also gives
            // 3857.
            _version = GetBaseUrlParamValue("version") ?? "1.3.0";
            _referenceSystemName = GetBaseUrlParamValue("refSystem") ?? "crs";
            _epsg = int.TryParse(GetBaseUrlParamValue("epsg"), out var epsg) ? epsg : 3857;
            _styles = GetBaseUrlParamValue("styles");

            // Without styles, one empty style per layer is sent, so three layers give ",,".
            if (string.IsNullOrEmpty(_styles))
            {
                _styles = string.Empty;
                for (int i = 1; i < _layers.Count; i++)
                {
                    _styles += ",";
                }
            }
        }

        public string GetBaseUrlParamValue(string paramName)
        {
            // Entries are comma-separated name=value pairs, and the first entry containing name=
            // anywhere is taken. Its text is removed from _urlParameters, so a repeated lookup
            // does not find it again, and the value is what remains after removing name=.
            var splitedParams = _urlParameters?.Split(',')?.Select(l => l.Trim())?.ToList();

            if (splitedParams == null || splitedParams.Count == 0)
            {
                return null;
            }

            var elementToGet = splitedParams.FirstOrDefault(p => p.Contains(paramName + "="));
            if (elementToGet == null)
            {
                return null;
            }

            _urlParameters = _urlParameters.Replace(elementToGet ?? "", "");
            return elementToGet.Replace(paramName + "=", "");
        }

        private MapExtent GetExtentFromTile(int x, int y, int zoom)
        {
            // The (x, y) tile corner supplies MinX and MaxY, and the (x + 1, y + 1) corner
            // supplies MaxX and MinY, in WGS84 degrees.
            var topRight = Coordinates.MapCoordinatesHelper.TileToWgs84Pos(x, y, zoom);
            var bottomLeft = Coordinates.MapCoordinatesHelper.TileToWgs84Pos(x + 1, y + 1, zoom);

            var extent = new MapExtent
            {
                MinX = topRight.X,
                MaxY = topRight.Y,
                MaxX = bottomLeft.X,
                MinY = bottomLeft.Y
            };

            //WMS 1.3.0 for epsg 4326 need to reverse minx/minY and maxX/maxY
            //https://gis.stackexchange.com/questions/51706/swapped-coordinates-in-wms-1-3-layer/85911#85911
            if (_version == "1.3.0" && _epsg == 4326)
            {
                return new MapExtent
                {
                    MinX = extent.MinY,
                    MinY = extent.MinX,
                    MaxX = extent.MaxY,
                    MaxY = extent.MaxX
                };
            }

            // For EPSG 3857 the degree extent is converted to Web Mercator. Any other EPSG gets
            // the degree extent as computed.
            if (_epsg == 3857)
            {
                return Coordinates.MapCoordinatesHelper.Wgs84ToWebMercator(extent);
            }

            return extent;
        }

        public override string ToString() => Name;

        public Uri GetMapUri(int x, int y, int z)
        {
            var extentFromTile = GetExtentFromTile(x, y, z);

            // The WMS parameters are joined with nothing if the base ends with ? or &, with & if
            // it already has a query, and otherwise with ?.
            var fullWmsUrl = _baseUrl + (_baseUrl.EndsWith("?") ? string.Empty :
                                         _baseUrl.EndsWith("&") ? string.Empty :
                                         _baseUrl.Contains("?") ? "&" :
                                         "?") + WmsPostFix;

            // escape colons and commas
            var layersStr = Uri.EscapeDataString(string.Join(",", _layers));

            // InvariantCulture keeps a dot as the decimal separator in the BBOX numbers, whatever
            // the machine culture.
            var mapUri = string.Format(CultureInfo.InvariantCulture,
                                       fullWmsUrl,
                                       extentFromTile.MinX, //{0}
                                       extentFromTile.MinY, //{1}
                                       extentFromTile.MaxX, //{2}
                                       extentFromTile.MaxY, //{3}
                                       _tileSizeInPixels, //{4}
                                       _epsg, //{5}
                                       layersStr, //{6}
                                       _version, //{7}
                                       _referenceSystemName,//{8}
                                       _imageType,//{9}
                                       _styles//{10}
                                       );

            if (!string.IsNullOrEmpty(_urlParameters))
            {
                // Entries not consumed in the constructor are passed through, with their commas
                // turned into &.
                mapUri += "&" + _urlParameters.Replace(",", "&");
            }

            return new Uri(mapUri);
        }
    }
}
