// Stands in for Xamarin.Forms.Maps (not served on NuGet): MapSpan, the region a map shows, as a
// centre and its height and width in degrees.
using System;

namespace Xamarin.Forms.Maps
{
    public sealed class MapSpan
    {
        private const double EarthRadiusMeters = 6371000;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        /// <summary>
        /// A span reaching the radius from the centre in each of the four directions.
        /// </summary>
        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            double latitudeDegrees = radius.Meters / MetersPerLatitudeDegree;
            double longitudeDegrees = latitudeDegrees / Math.Cos(center.Latitude * Math.PI / 180);
            return new MapSpan(center, 2 * latitudeDegrees, 2 * longitudeDegrees);
        }

        private static double MetersPerLatitudeDegree => EarthRadiusMeters * Math.PI / 180;
    }
}
