// Stands in for the Geo library (not served on NuGet): its Coordinate and IGeometry types, with the
// members that Unit.Common's WktConverter calls.
namespace Geo
{
    /// <summary>
    /// A WGS84 position; Geo takes latitude first.
    /// </summary>
    public class Coordinate
    {
        public Coordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }
}

namespace Geo.Abstractions.Interfaces
{
    public interface IGeometry
    {
    }
}
