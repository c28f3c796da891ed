using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Unit.Common.Enum;
using Unit.Common.Model.Map;
using Unit.Common.Model.Map.Shapes;

namespace Unit.Common.Tools.Map.Coordinates
{
    /// <summary>
    /// Distances, destinations and areas on a spherical earth, tile and Web Mercator maths, and
    /// conversions between the supported reference systems. Points are (longitude, latitude) in
    /// degrees unless a grid system says otherwise.
    /// </summary>
    public static class MapCoordinatesHelper
    {
        /// <summary>
        /// Mean earth radius, used for distances, destinations and areas.
        /// </summary>
        private const double EarthRadiusKm = 6371.0088;
        /// <summary>
        /// WGS84 semi-major axis, used by Web Mercator.
        /// </summary>
        private const double WebMercatorRadiusMeters = 6378137;
        private const int MaxZoom = 21;

        /// <summary>
        /// The point reached from source after rangeMeters along the great circle with the given
        /// bearing (0 = north, 90 = east, negative values turn west).
        /// </summary>
        public static UnitPoint CalculateDerivedPosition(UnitPoint source, double rangeMeters, double bearingDegrees)
        {
            var latitude = Deg2Rad(source.Latitude);
            var longitude = Deg2Rad(source.Longitude);
            var angularDistance = rangeMeters / 1000 / EarthRadiusKm;
            var bearing = Deg2Rad(bearingDegrees);

            var newLatitude = Math.Asin(Math.Sin(latitude) * Math.Cos(angularDistance) +
                                        Math.Cos(latitude) * Math.Sin(angularDistance) * Math.Cos(bearing));
            var newLongitude = longitude + Math.Atan2(Math.Sin(bearing) * Math.Sin(angularDistance) * Math.Cos(latitude),
                                                      Math.Cos(angularDistance) - Math.Sin(latitude) * Math.Sin(newLatitude));

            // Brought back into -180..180.
            var newLongitudeDegrees = (Rad2Deg(newLongitude) + 540) % 360 - 180;
            return new UnitPoint(newLongitudeDegrees, Rad2Deg(newLatitude));
        }

        /// <summary>
        /// Great-circle (haversine) distance in kilometres.
        /// </summary>
        public static double GetKmDistanceFromWgs84(UnitPoint a, UnitPoint b)
        {
            var deltaLatitude = Deg2Rad(b.Latitude - a.Latitude);
            var deltaLongitude = Deg2Rad(b.Longitude - a.Longitude);
            var h = Math.Sin(deltaLatitude / 2) * Math.Sin(deltaLatitude / 2) +
                    Math.Cos(Deg2Rad(a.Latitude)) * Math.Cos(Deg2Rad(b.Latitude)) *
                    Math.Sin(deltaLongitude / 2) * Math.Sin(deltaLongitude / 2);
            return 2 * EarthRadiusKm * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }

        /// <summary>
        /// Width along the top edge and height along the west edge, in kilometres.
        /// </summary>
        public static void GetKmBoxFromWgs84(UnitPoint topLeft, UnitPoint bottomRight, out double widthKm, out double heightKm)
        {
            widthKm = GetKmDistanceFromWgs84(topLeft, new UnitPoint(bottomRight.Longitude, topLeft.Latitude));
            heightKm = GetKmDistanceFromWgs84(topLeft, new UnitPoint(topLeft.Longitude, bottomRight.Latitude));
        }

        /// <summary>
        /// The deepest Web Mercator zoom at which a box of boxSizeKm still fits in one 256 px
        /// tile at this latitude; the inverse of MapRenderingBoundingBox.GetMetersPerPixel.
        /// </summary>
        public static int GetZoom(double latitude, double boxSizeKm)
        {
            var zoom = Math.Floor(Math.Log(MapRenderingBoundingBox.GetMetersPerPixel(latitude, 0) * 256 / (boxSizeKm * 1000), 2));
            if (double.IsNaN(zoom))
            {
                return MaxZoom;
            }
            return (int)Math.Max(0, Math.Min(MaxZoom, zoom));
        }

        /// <summary>
        /// The north-west corner of tile (x, y) at this zoom.
        /// </summary>
        public static UnitPoint TileToWgs84Pos(int x, int y, int zoom)
        {
            return new UnitPoint(BoundingBoxHelper.GetWgs84XOfColumn(x, zoom), BoundingBoxHelper.GetWgs84YOfRow(y, zoom));
        }

        /// <summary>
        /// EPSG:3857 metres, x in Longitude and y in Latitude.
        /// </summary>
        public static UnitPoint Wgs84ToWebMercator(double longitude, double latitude)
        {
            var x = WebMercatorRadiusMeters * Deg2Rad(longitude);
            var y = WebMercatorRadiusMeters * Math.Log(Math.Tan(Math.PI / 4 + Deg2Rad(latitude) / 2));
            return new UnitPoint(x, y);
        }

        public static MapExtent Wgs84ToWebMercator(MapExtent extent)
        {
            var min = Wgs84ToWebMercator(extent.MinX, extent.MinY);
            var max = Wgs84ToWebMercator(extent.MaxX, extent.MaxY);
            return new MapExtent(min.X, min.Y, max.X, max.Y);
        }

        private static UnitPoint WebMercatorToWgs84(double x, double y)
        {
            var longitude = Rad2Deg(x / WebMercatorRadiusMeters);
            var latitude = Rad2Deg(2 * Math.Atan(Math.Exp(y / WebMercatorRadiusMeters)) - Math.PI / 2);
            return new UnitPoint(longitude, latitude);
        }

        /// <summary>
        /// Goes through WGS84. A source or target of Null is taken as WGS84.
        /// </summary>
        public static UnitPoint ConvertCoordinates(this UnitPoint point, Epsg source, Epsg target)
        {
            UnitPoint wgs84;
            switch (source)
            {
                case Epsg.Null:
                case Epsg.Wgs84:
                    wgs84 = new UnitPoint(point.Longitude, point.Latitude);
                    break;
                case Epsg.Lv95:
                case Epsg.Ch1903:
                    wgs84 = Lv03_95CoordinatesHelper.Lv03_95toWgs84(point.X, point.Y);
                    break;
                case Epsg.Lambert93:
                    wgs84 = Lambert93CoordinatesHelper.Lambert93ToWgs84(point.X, point.Y);
                    break;
                case Epsg.WebMercator:
                    wgs84 = WebMercatorToWgs84(point.X, point.Y);
                    break;
                default:
                    throw new NotSupportedException($"Unsupported source EPSG {source}");
            }

            switch (target)
            {
                case Epsg.Null:
                case Epsg.Wgs84:
                    return wgs84;
                case Epsg.Lv95:
                    return Lv95CoordinatesHelper.Wgs84ToLv95(wgs84.Longitude, wgs84.Latitude);
                case Epsg.Ch1903:
                    return Lv03_95CoordinatesHelper.Wgs84ToLv03(wgs84.Longitude, wgs84.Latitude);
                case Epsg.Lambert93:
                    return Lambert93CoordinatesHelper.Wgs84ToLambert93(wgs84.Longitude, wgs84.Latitude);
                case Epsg.WebMercator:
                    return Wgs84ToWebMercator(wgs84.Longitude, wgs84.Latitude);
                default:
                    throw new NotSupportedException($"Unsupported target EPSG {target}");
            }
        }

        /// <summary>
        /// Formats a point already expressed in epsg: WGS84 as "latitude, longitude" with five
        /// decimals, grid systems as "easting, northing" in whole metres. withUnit adds the axis
        /// letters and units for display.
        /// </summary>
        public static string CoordinatesToString(this UnitPoint point, Epsg epsg = Epsg.Wgs84, bool withUnit = false)
        {
            var culture = CultureInfo.InvariantCulture;
            if (epsg == Epsg.Wgs84 || epsg == Epsg.Null)
            {
                return withUnit
                    ? string.Format(culture, "N {0:F5}°, E {1:F5}°", point.Latitude, point.Longitude)
                    : string.Format(culture, "{0:F5}, {1:F5}", point.Latitude, point.Longitude);
            }

            return withUnit
                ? string.Format(culture, "E {0:F0} m, N {1:F0} m", point.X, point.Y)
                : string.Format(culture, "{0:F0}, {1:F0}", point.X, point.Y);
        }

        /// <summary>
        /// The middle of the box around the points; null for no points.
        /// </summary>
        public static UnitPoint GetCenter(List<UnitPoint> points)
        {
            if (points == null || points.Count == 0)
            {
                return null;
            }
            return new UnitPoint((points.Min(p => p.Longitude) + points.Max(p => p.Longitude)) / 2,
                                 (points.Min(p => p.Latitude) + points.Max(p => p.Latitude)) / 2);
        }

        /// <summary>
        /// Area in km² of the ring (closed implicitly) on the sphere: positive when the vertices
        /// run counter-clockwise, negative when clockwise.
        /// </summary>
        public static double ComputeSignedArea(List<UnitPoint> path)
        {
            if (path == null || path.Count < 3)
            {
                return 0;
            }

            // Sum of the signed areas of the triangles each edge makes with the south pole.
            double total = 0;
            var previous = path[path.Count - 1];
            foreach (var current in path)
            {
                var tan1 = Math.Tan((Math.PI / 2 - Deg2Rad(previous.Latitude)) / 2);
                var tan2 = Math.Tan((Math.PI / 2 - Deg2Rad(current.Latitude)) / 2);
                var deltaLongitude = Deg2Rad(current.Longitude - previous.Longitude);
                var t = tan1 * tan2;
                total += 2 * Math.Atan2(t * Math.Sin(deltaLongitude), 1 + t * Math.Cos(deltaLongitude));
                previous = current;
            }
            return total * EarthRadiusKm * EarthRadiusKm;
        }

        private static double Deg2Rad(double deg)
        {
            return deg * Math.PI / 180;
        }

        private static double Rad2Deg(double rad)
        {
            return rad * 180 / Math.PI;
        }
    }
}
