/*
 * Builds map extents from one point or a list of points. A single point gets the box of a 100 m
 * radius span around it. A list gets its bounding box, and the shared coordinate helper then
 * pushes both corners outward by a margin.
 */
using Unit.Common.Model.Map;
using Unit.Common.Model.Map.Shapes;
using Xamarin.Forms.Maps;

namespace Unit.Client.Common.Map
{
    public static class MapCoordinatesExtension
    {
        /// <summary>
        /// Fraction of the box's larger side used as the outward margin: a larger side of 5 gives 5
        /// * 1000 * 0.2 = 1000.
        /// </summary>
        private const double BOX_MARGIN = 0.2;
        
        /// <summary>
        /// Converts a single point to map extent
        /// </summary>
        /// <param name="coordinates">Point</param>
        /// <returns>Map Extent</returns>
        public static MapExtent ToMapExtent(this UnitPoint coordinates)
        {
            MapSpan span = MapSpan.FromCenterAndRadius(new Xamarin.Forms.Maps.Position(coordinates.Latitude, coordinates.Longitude), Distance.FromMeters(100));
            // Arguments are west longitude, north latitude, east longitude, south latitude, the
            // same order as the list overload's result.
            return new MapExtent(span.Center.Longitude - (span.LongitudeDegrees / 2), span.Center.Latitude + (span.LatitudeDegrees / 2), span.Center.Longitude + (span.LongitudeDegrees / 2), span.Center.Latitude - (span.LatitudeDegrees / 2));
        }

        /// <summary>
        /// Converts a list of points to map extent
        /// </summary>
        /// <param name="coordinates">Points</param>
        /// <returns>Map Extent</returns>
        public static MapExtent ToMapExtent(this System.Collections.Generic.List<UnitPoint> coordinates)
        {
            // A bound still at zero takes the next point's value, and an empty list leaves all
            // four bounds at zero.
            double minX = 0, maxX = 0, minY = 0, maxY = 0;
            foreach(UnitPoint item in coordinates)
            {
                if (minX == 0 || item.X < minX)
                {
                    minX = item.X;
                }

                if (maxX== 0 || item.X > maxX)
                {
                    maxX = item.X;
                }

                if (minY== 0 || item.Y < minY)
                {
                    minY = item.Y;
                }

                if (maxY== 0 || item.Y > maxY)
                {
                    maxY = item.Y;
                }
            }

            // X holds longitude and Y latitude, so the top-left corner pairs the smallest
            // longitude with the largest latitude.
            UnitPoint topLeft = new UnitPoint(minX, maxY);
            UnitPoint bottomRight = new UnitPoint(maxX, minY);

            if (coordinates.Count == 0)
            {
                // With no points, both corners start at (0, 0) and each moves 100 in opposite
                // directions, giving a fixed small box.
                topLeft = Unit.Common.Tools.Map.Coordinates.MapCoordinatesHelper.CalculateDerivedPosition(topLeft, 100, -45);
                bottomRight = Unit.Common.Tools.Map.Coordinates.MapCoordinatesHelper.CalculateDerivedPosition(bottomRight, 100, 135);
            }
            else
            {
                Unit.Common.Tools.Map.Coordinates.MapCoordinatesHelper.GetKmBoxFromWgs84(topLeft, bottomRight, out double dX, out double dY);

                // The larger of the two sides sets a single margin, so both corners move the same
                // distance.
                double max = System.Math.Max(dX, dY);

                double precisedMargin = max * 1000 * BOX_MARGIN;

                // Bearings -45 and 135 are 180 apart, so the corners move away from each other and
                // the box grows.
                topLeft = Unit.Common.Tools.Map.Coordinates.MapCoordinatesHelper.CalculateDerivedPosition(topLeft, precisedMargin, -45);
                bottomRight = Unit.Common.Tools.Map.Coordinates.MapCoordinatesHelper.CalculateDerivedPosition(bottomRight, precisedMargin, 135);
            }

            return new MapExtent(topLeft.Longitude, topLeft.Latitude, bottomRight.Longitude, bottomRight.Latitude);
        }
    }
}
