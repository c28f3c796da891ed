using Unit.Common.Model.Map;
using Unit.Common.Model.Map.Shapes;
using Xamarin.Forms.Maps;

namespace Unit.Client.Common.Map
{
    public static class PositionExtension
    {
        /// <summary>
        /// Converts a Position to UnitPoint
        /// </summary>
        /// <param name="position">Position</param>
        /// <returns>UnitPoint</returns>
        public static UnitPoint ToMapCoordinates(this Position position)
        {
            // UnitPoint is built longitude first (X) and latitude second (Y), the reverse of the
            // order Position uses.
            return new UnitPoint(position.Longitude, position.Latitude);
        }

        /// <summary>
        /// Converts a Position to Map Span
        /// </summary>
        /// <param name="position">Position</param>
        /// <returns>Map Span</returns>
        public static MapSpan ToMapSpan(this Position position)
        {
            // Fixed 100 m radius, matching the single-point extent.
            return MapSpan.FromCenterAndRadius(position, Distance.FromMeters(100));
        }

        /// <summary>
        /// Converts a Position to Map Extent
        /// </summary>
        /// <param name="position">Position</param>
        /// <returns>Map Extent</returns>
        public static MapExtent ToMapExtent(this Position position)
        {
            // Goes through UnitPoint, so it gets the same 100 m area as the single-point
            // ToMapExtent.
            return position.ToMapCoordinates().ToMapExtent();
        }
    }
}
