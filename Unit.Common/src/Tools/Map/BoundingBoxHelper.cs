/*
 * Builds comma-separated bounding box strings in LV03, LV95, WGS84 and Web Mercator coordinates.
 * It also turns slippy-map tile column, row and zoom into WGS84 edges and appends them to a URL as
 * a BBOX parameter. Overloads that format with the current culture replace a comma decimal
 * separator with a dot, so every number uses a dot. V111 lists east before north, and V130 lists
 * north before east.
 */
using System;
using System.Globalization;
using Unit.Common.Tools.Map.Coordinates;

namespace Unit.Common.Tools.Map
{
    public class BoundingBoxHelper
    {
        /// <summary>
        /// Centres the box on the point: east ± width/2 and north ± height/2, in the order min
        /// east, min north, max east, max north.
        /// </summary>
        public static string GetLv03BoundingBoxV111(double north, double east, double boxWidthInMeters, double boxHeightInMeters)
        {
            var area =
                (east - (boxWidthInMeters / 2)).ToString().Replace(",", ".") + "," +
                (north - (boxHeightInMeters / 2)).ToString().Replace(",", ".") + "," +
                (east + (boxWidthInMeters / 2)).ToString().Replace(",", ".") + "," +
                (north + (boxHeightInMeters / 2)).ToString().Replace(",", ".");
            return area;
        }

        public static string GetLv03BoundingBoxV130(double north, double east, double boxWidthInMeters, double boxHeightInMeters)
        {
            var area =
                (north - (boxHeightInMeters / 2)).ToString().Replace(",", ".") + "," +
                (east - (boxWidthInMeters / 2)).ToString().Replace(",", ".") + "," +
                (north + (boxHeightInMeters / 2)).ToString().Replace(",", ".") + "," +
                (east + (boxWidthInMeters / 2)).ToString().Replace(",", ".");
            return area;
        }

        public static string GetLv95BoundingBox(MapRenderingBoundingBox mapParams)
        {
            // The upper-left longitude is paired with the bottom-right latitude, so `upperLeft`
            // holds the south-west corner and `bottomRight` holds the north-east corner. The
            // string is therefore min X, min Y, max X, max Y in LV95.
            var upperLeft = Lv95CoordinatesHelper.Wgs84ToLv95(mapParams.UpperLeft.Longitude, mapParams.BottomRight.Latitude);
            var bottomRight = Lv95CoordinatesHelper.Wgs84ToLv95(mapParams.BottomRight.Longitude, mapParams.UpperLeft.Latitude);

            var area =
                upperLeft.X.ToString(CultureInfo.InvariantCulture) + "," +
                upperLeft.Y.ToString(CultureInfo.InvariantCulture).Replace(",", ".") + "," +
                bottomRight.X.ToString(CultureInfo.InvariantCulture) + "," +
                bottomRight.Y.ToString(CultureInfo.InvariantCulture).Replace(",", ".");
            return area;
        }


        public static string GetWgs84MercatorBoundingBox(MapRenderingBoundingBox mapParams)
        {
            // Uses the same corner pairing as the LV95 overload, so the output is south-west X,Y
            // then north-east X,Y in Web Mercator.
            var upperLeft = MapCoordinatesHelper.Wgs84ToWebMercator(mapParams.UpperLeft.Longitude, mapParams.BottomRight.Latitude);

            var bottomRight = MapCoordinatesHelper.Wgs84ToWebMercator(mapParams.BottomRight.Longitude, mapParams.UpperLeft.Latitude);

            var area =
                upperLeft.X.ToString(CultureInfo.InvariantCulture) + "," +
                upperLeft.Y.ToString(CultureInfo.InvariantCulture).Replace(",", ".") + "," +
                bottomRight.X.ToString(CultureInfo.InvariantCulture) + "," +
                bottomRight.Y.ToString(CultureInfo.InvariantCulture).Replace(",", ".");
            return area;
        }

        /// <summary>
        /// Passes north and east into their matching slots of V111.
        /// </summary>
        public static string GetLv03BoundingBox(double east, double north, double boxWidthMeters, double boxHeightMeters)
        {
            return GetLv03BoundingBoxV111(north, east, boxWidthMeters, boxHeightMeters);
        }

        /// <summary>
        /// The sizes are added to degree values, so they act in degrees despite their names. The
        /// order is lat, lon, lat, lon; for example, lat 46 and lon 7 with the defaults give
        /// 45.95,6.95,46.05,7.05.
        /// </summary>
        public static string GetWgs84BoundingBox(double latitude, double longitude, double boxWidthInMeters = 0.1, double boxHeightInMeters = 0.1)
        {
            var area =
                (latitude - (boxWidthInMeters / 2)).ToString().Replace(",", ".") + "," +
                (longitude - (boxHeightInMeters / 2)).ToString().Replace(",", ".") + "," +
                (latitude + (boxWidthInMeters / 2)).ToString().Replace(",", ".") + "," +
                (longitude + (boxHeightInMeters / 2)).ToString().Replace(",", ".");
            return area;
        }

        /// <summary>
        /// The order is south latitude, west longitude, north latitude, east longitude, with
        /// latitude first in each pair.
        /// </summary>
        public static string GetWgs84BoundingBox(MapRenderingBoundingBox mapParams)
        {
            var extent =
                mapParams.BottomRight.Latitude.ToString(CultureInfo.InvariantCulture) + "," +
                mapParams.UpperLeft.Longitude.ToString(CultureInfo.InvariantCulture).Replace(",", ".") + "," +
                mapParams.UpperLeft.Latitude.ToString(CultureInfo.InvariantCulture) + "," +
                mapParams.BottomRight.Longitude.ToString(CultureInfo.InvariantCulture).Replace(",", ".");
            return extent;
        }

        /// <summary>
        /// Builds a degree box around the point, with a default of 0.001° each way. Each corner is
        /// converted to LV95 with longitude passed first, as the other calls here do, and the
        /// result is min X, min Y, max X, max Y.
        /// </summary>
        public static string GetLv95BoundingBox(double wgs84Latitude, double wgs84Longitude, double boxWidth = 0.001, double boxHeight = 0.001)
        {
            var wgs84MinX = wgs84Latitude - boxWidth / 2;
            var wgs84MinY = wgs84Longitude - boxHeight / 2;
            var wgs84maxX = wgs84Latitude + boxWidth / 2;
            var wgs84maxY = wgs84Longitude + boxHeight / 2;

            var minCoords = Lv95CoordinatesHelper.Wgs84ToLv95(wgs84MinY, wgs84MinX);
            var maxCoords = Lv95CoordinatesHelper.Wgs84ToLv95(wgs84maxY, wgs84maxX);

            var area = (minCoords.X).ToString().Replace(",", ".") + "," +
                       (minCoords.Y).ToString().Replace(",", ".") + "," +
                       (maxCoords.X).ToString().Replace(",", ".") + "," +
                       (maxCoords.Y).ToString().Replace(",", ".");

            return area;
        }

        public static double GetWgs84XOfColumn(int column, int zoom)
        {
            double x = column;
            double z = zoom;
            // Converts a tile column to the longitude of its west edge. For example, column 1 at
            // zoom 1 gives 1/2·360−180 = 0.
            return x / Math.Pow(2.0, z) * 360.0 - 180;
        }

        public static double GetWgs84YOfRow(int row, int zoom)
        {
            double y = row;
            double z = zoom;
            var n = Math.PI - 2.0 * Math.PI * y / Math.Pow(2.0, z);
            // The expression 0.5·(eⁿ−e⁻ⁿ) is sinh(n), so this gives the Web Mercator latitude of a
            // row's north edge. Row 0 gives about 85.0511°, and row 2^(z−1) gives 0.
            return 180.0 / Math.PI * Math.Atan(0.5 * (Math.Exp(n) - Math.Exp(-n)));
        }

        public static string GetWgs84UrlWithBbox(string urlTemplate, int x, int y, int z)
        {
            var left = GetWgs84XOfColumn(x, z);
            var right = GetWgs84XOfColumn(x + 1, z);
            // Rows grow southward, so row y+1 gives the tile's south edge and row y its north
            // edge. The BBOX is therefore west, south, east, north, appended with "&" to a
            // template that already has a query string.
            var top = GetWgs84YOfRow(y + 1, z);
            var bottom = GetWgs84YOfRow(y, z);

            // Invariant culture keeps dot decimal separators in the BBOX list.
            return string.Format(CultureInfo.InvariantCulture, "{0}&BBOX={1},{2},{3},{4}", urlTemplate, left, top, right, bottom);

        }
    }
}
