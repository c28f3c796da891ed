// Stands in for the Geo library (not served on NuGet): its WKT reader and writer, handing on to
// NetTopologySuite's WKTReader and WKTWriter. WKT is x-first, so X is the longitude.
using System;
using System.Linq;
using Geo.Abstractions.Interfaces;
using Geo.Geometries;
using Nts = NetTopologySuite.Geometries;

namespace Geo.IO.Wkt
{
    public class WktReader
    {
        public IGeometry Read(string wkt)
        {
            return FromNts(new NetTopologySuite.IO.WKTReader().Read(wkt));
        }

        private static IGeometry FromNts(Nts.Geometry geometry)
        {
            switch (geometry)
            {
                case Nts.Point point:
                    return new Point(point.Y, point.X);
                case Nts.LineString lineString:
                    return new LineString(lineString.Coordinates.Select(ToGeo));
                case Nts.Polygon polygon:
                    // Holes are dropped here because only the NetTopologySuite shell becomes the
                    // Geo polygon, whereas the Geo library's own reader keeps interior rings.
                    return new Polygon(polygon.Shell.Coordinates.Select(ToGeo));
                case Nts.MultiPoint multiPoint:
                    return new MultiPoint(multiPoint.Geometries.Select(g => (Point)FromNts(g)));
                case Nts.MultiLineString multiLineString:
                    return new MultiLineString(multiLineString.Geometries.Select(g => (LineString)FromNts(g)));
                case Nts.MultiPolygon multiPolygon:
                    return new MultiPolygon(multiPolygon.Geometries.Select(g => (Polygon)FromNts(g)));
                case Nts.GeometryCollection collection:
                    return new GeometryCollection(collection.Geometries.Select(FromNts));
                default:
                    throw new NotSupportedException("Unsupported WKT geometry: " + geometry.GeometryType);
            }
        }

        private static Coordinate ToGeo(Nts.Coordinate coordinate)
        {
            return new Coordinate(coordinate.Y, coordinate.X);
        }
    }

    public class WktWriter
    {
        private static readonly Nts.GeometryFactory Factory = new Nts.GeometryFactory();

        public string Write(IGeometry geometry)
        {
            return new NetTopologySuite.IO.WKTWriter().Write(ToNts(geometry));
        }

        private static Nts.Geometry ToNts(IGeometry geometry)
        {
            switch (geometry)
            {
                case Point point:
                    return Factory.CreatePoint(ToNts(point.Coordinate));
                case Polygon polygon:
                    return ToNtsPolygon(polygon);
                case LineString lineString:
                    return Factory.CreateLineString(lineString.Coordinates.Select(ToNts).ToArray());
                case MultiPoint multiPoint:
                    return Factory.CreateMultiPoint(multiPoint.Geometries.Select(g => (Nts.Point)ToNts(g)).ToArray());
                case MultiLineString multiLineString:
                    return Factory.CreateMultiLineString(multiLineString.Geometries.Select(g => (Nts.LineString)ToNts(g)).ToArray());
                case MultiPolygon multiPolygon:
                    return Factory.CreateMultiPolygon(multiPolygon.Geometries.Select(g => ToNtsPolygon((Polygon)g)).ToArray());
                case GeometryCollection collection:
                    return Factory.CreateGeometryCollection(collection.Geometries.Select(ToNts).ToArray());
                default:
                    throw new NotSupportedException("Unsupported geometry: " + geometry?.GetType().Name);
            }
        }

        private static Nts.Polygon ToNtsPolygon(Polygon polygon)
        {
            return Factory.CreatePolygon(polygon.Shell.Coordinates.Select(ToNts).ToArray());
        }

        private static Nts.Coordinate ToNts(Coordinate coordinate)
        {
            return new Nts.Coordinate(coordinate.Longitude, coordinate.Latitude);
        }
    }
}
