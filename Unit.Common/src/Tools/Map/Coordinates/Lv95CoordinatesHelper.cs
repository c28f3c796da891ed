namespace Unit.Common.Tools.Map.Coordinates
{
    /// <summary>
    /// WGS84 to Swiss LV95 (E, N) with swisstopo's approximate formula (about a metre of
    /// accuracy); easting in Longitude and northing in Latitude.
    /// </summary>
    public static class Lv95CoordinatesHelper
    {
        public static Unit.Common.Model.Map.Shapes.UnitPoint Wgs84ToLv95(double longitude, double latitude)
        {
            // Auxiliary values: sexagesimal seconds relative to Bern, in units of 10000".
            var phi = (latitude * 3600 - 169028.66) / 10000;
            var lambda = (longitude * 3600 - 26782.5) / 10000;

            var east = 2600072.37
                       + 211455.93 * lambda
                       - 10938.51 * lambda * phi
                       - 0.36 * lambda * phi * phi
                       - 44.54 * lambda * lambda * lambda;
            var north = 1200147.07
                        + 308807.95 * phi
                        + 3745.25 * lambda * lambda
                        + 76.63 * phi * phi
                        - 194.56 * lambda * lambda * phi
                        + 119.79 * phi * phi * phi;
            return new Unit.Common.Model.Map.Shapes.UnitPoint(east, north);
        }
    }
}
