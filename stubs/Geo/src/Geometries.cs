// Stands in for the Geo library (not served on NuGet): the geometry types that Unit.Common's
// WktConverter builds and reads, with only the members it calls.
using System.Collections.Generic;
using System.Linq;
using Geo.Abstractions.Interfaces;

namespace Geo.Geometries
{
    public class Point : IGeometry
    {
        public Point(double latitude, double longitude)
        {
            Coordinate = new Coordinate(latitude, longitude);
        }

        public Coordinate Coordinate { get; }
    }

    public class LineString : IGeometry
    {
        public LineString(IEnumerable<Coordinate> coordinates)
        {
            Coordinates = coordinates.ToList();
        }

        public IReadOnlyList<Coordinate> Coordinates { get; }
    }

    /// <summary>
    /// A closed line string; the first coordinate is repeated at the end.
    /// </summary>
    public class LinearRing : LineString
    {
        public LinearRing(IEnumerable<Coordinate> coordinates) : base(coordinates)
        {
        }
    }

    /// <summary>
    /// Only the outer shell is kept.
    /// </summary>
    public class Polygon : IGeometry
    {
        public Polygon(IEnumerable<Coordinate> shell)
        {
            Shell = new LinearRing(shell);
        }

        public LinearRing Shell { get; }
    }

    public class GeometryCollection : IGeometry
    {
        public GeometryCollection(IEnumerable<IGeometry> geometries)
        {
            Geometries = geometries.ToList();
        }

        public IReadOnlyList<IGeometry> Geometries { get; }
    }

    public class MultiPoint : GeometryCollection
    {
        public MultiPoint(IEnumerable<Point> points) : base(points)
        {
        }
    }

    public class MultiLineString : GeometryCollection
    {
        public MultiLineString(IEnumerable<LineString> lineStrings) : base(lineStrings)
        {
        }
    }

    public class MultiPolygon : GeometryCollection
    {
        public MultiPolygon(IEnumerable<Polygon> polygons) : base(polygons)
        {
        }
    }
}
