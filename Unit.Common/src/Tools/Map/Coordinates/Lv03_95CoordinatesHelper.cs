namespace Unit.Common.Tools.Map.Coordinates
{
    /// <summary>
    /// Converts between WGS84 degrees and the Swiss grids LV03 (y, x) and LV95 (E, N) with
    /// swisstopo's approximate formulas (about a metre of accuracy). The UnitPoint holds the
    /// easting in Longitude and the northing in Latitude.
    /// </summary>
    public static class Lv03_95CoordinatesHelper
    {
        /// <summary>
        /// LV95 adds these to the LV03 easting and northing.
        /// </summary>
        private const double Lv95EastOffset = 2000000;
        private const double Lv95NorthOffset = 1000000;

        public static Unit.Common.Model.Map.Shapes.UnitPoint Wgs84ToLv03(double longitude, double latitude)
        {
            var lv95 = Lv95CoordinatesHelper.Wgs84ToLv95(longitude, latitude);
            return new Unit.Common.Model.Map.Shapes.UnitPoint(lv95.Longitude - Lv95EastOffset, lv95.Latitude - Lv95NorthOffset);
        }

        /// <summary>
        /// Takes LV03 (y, x) or LV95 (E, N): an easting of 2,000,000 or more is LV95.
        /// </summary>
        public static Unit.Common.Model.Map.Shapes.UnitPoint Lv03_95toWgs84(double x, double y)
        {
            if (x < Lv95EastOffset)
            {
                x += Lv95EastOffset;
                y += Lv95NorthOffset;
            }

            // Auxiliary values relative to Bern, in units of 1000 km.
            var east = (x - 2600000) / 1000000;
            var north = (y - 1200000) / 1000000;

            var lambda = 2.6779094
                         + 4.728982 * east
                         + 0.791484 * east * north
                         + 0.1306 * east * north * north
                         - 0.0436 * east * east * east;
            var phi = 16.9023892
                      + 3.238272 * north
                      - 0.270978 * east * east
                      - 0.002528 * north * north
                      - 0.0447 * east * east * north
                      - 0.0140 * north * north * north;

            // From units of 10000" to degrees.
            return new Unit.Common.Model.Map.Shapes.UnitPoint(lambda * 100 / 36, phi * 100 / 36);
        }
    }
}
