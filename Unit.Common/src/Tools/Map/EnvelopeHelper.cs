/*
 * Converts a MapExtent between WGS84 and LV03 by converting its min and max corners separately
 * with Lv03_95CoordinatesHelper. Each converted point's Longitude becomes X and its Latitude
 * becomes Y.
 */
using Unit.Common.Model.Map;
using Unit.Common.Tools.Map.Coordinates;

namespace Unit.Common.Tools.Map
{
    public static class EnvelopeHelper
    {
        public static MapExtent Wgs84toLv03(MapExtent envWgs84)
        {
            var lv03min = Lv03_95CoordinatesHelper.Wgs84ToLv03(envWgs84.MinX, envWgs84.MinY);
            var lv03max = Lv03_95CoordinatesHelper.Wgs84ToLv03(envWgs84.MaxX, envWgs84.MaxY);
            // Only the two corners are converted. The new extent is the box through those
            // converted corners, not the transformed outline of the original box.
            return new MapExtent(lv03min.Longitude, lv03min.Latitude, lv03max.Longitude, lv03max.Latitude);
        }

        public static MapExtent Lv03toWgs84(MapExtent envLv03)
        {
            var w84min = Lv03_95CoordinatesHelper.Lv03_95toWgs84(envLv03.MinX, envLv03.MinY);
            var w84max = Lv03_95CoordinatesHelper.Lv03_95toWgs84(envLv03.MaxX, envLv03.MaxY);
            // west, south, east, north !!!!! important order for some panels
            return new MapExtent(w84min.Longitude, w84min.Latitude, w84max.Longitude, w84max.Latitude);
        }
    }
}
