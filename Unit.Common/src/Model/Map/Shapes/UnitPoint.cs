/*
 * Holds one position as longitude and latitude and also exposes them as X and Y. It acts as a
 * shape with a single vertex. Equality and hashing both use the coordinate pair, so equal points
 * hash alike.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Unit.Common.Model.Map.Shapes
{
    /// <summary>
    /// A WGS84 position, or a projected easting/northing held in Longitude/Latitude. Two points
    /// are equal when their coordinates are.
    /// </summary>
    public class UnitPoint : IShape
    {
        /// <summary>
        /// 0/0 stands for "no position".
        /// </summary>
        public UnitPoint()
        {
        }

        public UnitPoint(double longitude, double latitude)
        {
            Longitude = longitude;
            Latitude = latitude;
        }

        public double Longitude { get; set; }
        public double Latitude { get; set; }

        [JsonIgnore, System.Text.Json.Serialization.JsonIgnore]
        public double X => Longitude;
        [JsonIgnore, System.Text.Json.Serialization.JsonIgnore]
        public double Y => Latitude;

        /// <summary>
        /// The comparison is exact: a point a tiny fraction away from 0/0 is not the origin.
        /// </summary>
        [JsonIgnore, System.Text.Json.Serialization.JsonIgnore]
        public bool IsOrigin => Longitude == 0 && Latitude == 0;

        [JsonIgnore, System.Text.Json.Serialization.JsonIgnore]
        public MapShapeType ShapeType => MapShapeType.Pin;

        /// <summary>
        /// Returns a new list that holds this very instance, so changing the list leaves the point
        /// alone, but changing the returned point changes this one.
        /// </summary>
        public List<UnitPoint> GetPoints() => new List<UnitPoint> { this };

        public override bool Equals(object obj)
        {
            return obj is UnitPoint other && Longitude.Equals(other.Longitude) && Latitude.Equals(other.Latitude);
        }

        public override int GetHashCode()
        {
            return (Longitude, Latitude).GetHashCode();
        }

        public override string ToString() => $"{Longitude} {Latitude}";
    }
}
