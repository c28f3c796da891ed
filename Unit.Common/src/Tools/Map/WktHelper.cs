/*
 * Parses WKT with NetTopologySuite to reproject geometries between EPSG systems, find centroids
 * and containment, and measure along lines. ConvertWkt rebuilds each supported geometry from
 * coordinates passed one by one through MapCoordinatesHelper.ConvertCoordinates, and recurses for
 * collections. The line helpers walk a LineString segment by segment, summing km lengths from
 * GetKmDistanceFromWgs84, while projection, point matching and interpolation happen in the raw
 * coordinate plane. They pass X as the first UnitPoint value, whereas DistanceSegmentPoint puts
 * latitude in X. GetDistanceFromPointOnWkt expects a point lying on the line;
 * GetPointOnWktFromDistance goes the other way, from a km distance to a coordinate.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Unit.Common.Tools.Map
{
    public static class WktHelper
    {
        public static string ConvertWkt(string wkt, Unit.Common.Enum.Epsg sourceEpsg, Unit.Common.Enum.Epsg targetEpsg)
        {
            // Null or empty input returns null. A parsed geometry of a type not handled by the
            // switch returns an empty string.
            if (string.IsNullOrEmpty(wkt))
            {
                return null;
            }

            var reader = new NetTopologySuite.IO.WKTReader();
            var writer = new NetTopologySuite.IO.WKTWriter();
            var coordinates = new List<NetTopologySuite.Geometries.Coordinate>();
            // The factory stamps the target EPSG code as SRID on the geometries it builds. Each
            // converted point comes back and is read as (Longitude, Latitude) for the new X and Y.
            var gf = NetTopologySuite.NtsGeometryServices.Instance.CreateGeometryFactory((int)targetEpsg);

            var geometry = reader.Read(wkt);

            // Dispatches on the geometry type name. Each branch rebuilds the same shape from
            // converted coordinates, so vertex count and order are kept.
            switch (geometry.GeometryType)
            {
                case "LineString":
                    foreach (var coordinate in geometry.Coordinates)
                    {
                        var newcoo = Coordinates.MapCoordinatesHelper.ConvertCoordinates(new Model.Map.Shapes.UnitPoint(coordinate.X, coordinate.Y), sourceEpsg, targetEpsg);
                        coordinates.Add(new NetTopologySuite.Geometries.Coordinate(newcoo.Longitude, newcoo.Latitude));
                    }
                    return writer.Write(gf.CreateLineString(coordinates.ToArray()));
                // Each part gets its own coordinate list, so the parts stay separate lines in the
                // result.
                case "MultiLineString":
                    var multiLineString = new List<NetTopologySuite.Geometries.LineString>();
                    foreach (var geometry3 in ((NetTopologySuite.Geometries.MultiLineString)geometry).Geometries)
                    {
                        var coordinates3 = new List<NetTopologySuite.Geometries.Coordinate>();
                        foreach (var coordinate in geometry3.Coordinates)
                        {
                            var newcoo = Coordinates.MapCoordinatesHelper.ConvertCoordinates(new Model.Map.Shapes.UnitPoint(coordinate.X, coordinate.Y), sourceEpsg, targetEpsg);
                            coordinates3.Add(new NetTopologySuite.Geometries.Coordinate(newcoo.Longitude, newcoo.Latitude));
                        }
                        multiLineString.Add(new NetTopologySuite.Geometries.LineString(coordinates3.ToArray()));
                    }
                    return writer.Write(gf.CreateMultiLineString(multiLineString.ToArray()));
                case "Polygon":
                    return writer.Write(ConvertPolygon((NetTopologySuite.Geometries.Polygon)geometry));
                // Each member polygon goes through ConvertPolygon, so its holes are kept.
                case "MultiPolygon":
                    var polygons = new List<NetTopologySuite.Geometries.Polygon>();
                    foreach (var geometry3 in ((NetTopologySuite.Geometries.MultiPolygon)geometry).Geometries)
                    {
                        polygons.Add(ConvertPolygon((NetTopologySuite.Geometries.Polygon)geometry3));
                    }
                    return writer.Write(gf.CreateMultiPolygon(polygons.ToArray()));
                case "Point":
                    var converted = Coordinates.MapCoordinatesHelper.ConvertCoordinates(new Model.Map.Shapes.UnitPoint(geometry.Coordinate.X, geometry.Coordinate.Y), sourceEpsg, targetEpsg);
                    return writer.Write(gf.CreatePoint(new NetTopologySuite.Geometries.Coordinate(converted.Longitude, converted.Latitude)));
                // Collections are handled by recursion: each member is written back to WKT,
                // converted, and appended with ", ". The final Remove then drops the trailing
                // separator before the closing parenthesis.
                case "GeometryCollection":
                    var s = "GEOMETRYCOLLECTION(";
                    foreach (var geometry3 in ((NetTopologySuite.Geometries.GeometryCollection)geometry).Geometries)
                    {
                        s += ConvertWkt(geometry3.ToText(), sourceEpsg, targetEpsg);
                        s += ", ";
                    }

                    s = s.Remove(s.Length - 2, 2);
                    s += ")";
                    return s;
            }
            return "";

            // Each ring is converted on its own, so a hole stays a hole and every ring stays
            // closed.
            NetTopologySuite.Geometries.Polygon ConvertPolygon(NetTopologySuite.Geometries.Polygon polygon)
            {
                var rings = new List<NetTopologySuite.Geometries.LinearRing>();
                // Prepend puts the exterior ring first, so rings[0] becomes the shell and the rest
                // become holes in their original order.
                foreach (var ring in polygon.InteriorRings.Prepend(polygon.ExteriorRing))
                {
                    var ringCoordinates = new List<NetTopologySuite.Geometries.Coordinate>();
                    foreach (var coordinate in ring.Coordinates)
                    {
                        var newcoo = Coordinates.MapCoordinatesHelper.ConvertCoordinates(new Model.Map.Shapes.UnitPoint(coordinate.X, coordinate.Y), sourceEpsg, targetEpsg);
                        ringCoordinates.Add(new NetTopologySuite.Geometries.Coordinate(newcoo.Longitude, newcoo.Latitude));
                    }
                    rings.Add(gf.CreateLinearRing(ringCoordinates.ToArray()));
                }
                return gf.CreatePolygon(rings[0], rings.Skip(1).ToArray());
            }
        }

        public static Model.Map.Shapes.UnitPoint FindWktCenter(string wkt)
        {
            var reader = new NetTopologySuite.IO.WKTReader();

            var geometry = reader.Read(wkt);

            // The centroid is computed in the WKT's own coordinate units. For a polygon it is the
            // area centroid, which can fall outside a concave shape.
            var centroid = geometry.Centroid;
            return new Model.Map.Shapes.UnitPoint(centroid.X, centroid.Y);
        }

        public static bool IsPointInsideWkt(string wkt, Model.Map.Shapes.UnitPoint point)
        {
            var reader = new NetTopologySuite.IO.WKTReader();

            var geometry = reader.Read(wkt);
            // The point goes in as (Longitude, Latitude), so the WKT must have longitude in X.
            // Contains is false for a point lying exactly on a polygon's boundary.
            var newPoint = new NetTopologySuite.Geometries.Point(new NetTopologySuite.Geometries.Coordinate(point.Longitude, point.Latitude));

            return geometry.Contains(newPoint);
        }

        public static bool IsPoint(string wkt)
        {
            // Null or empty input returns false without parsing. A parse failure is rethrown
            // wrapped, with the offending WKT in the message.
            try
            {
                if (string.IsNullOrEmpty(wkt))
                {
                    return false;
                }

                var wktReader = new NetTopologySuite.IO.WKTReader();
                var geometry = wktReader.Read(wkt);
                var ogcGeometryType = geometry.OgcGeometryType;
                return ogcGeometryType == NetTopologySuite.Geometries.OgcGeometryType.Point;
            }
            catch (Exception e)
            {
                var exceptionMsg = $"Error checking isPoint for WKT: {wkt}";
                throw new Exception(exceptionMsg, e);
            }
        }

        public static (double distance, Model.Map.Shapes.UnitSegment nearestSegment) GetClosestSegment(Model.Map.Shapes.UnitPoint point, List<Model.Map.Shapes.UnitSegment> segments)
        {
            // Each parallel iteration writes only its own slot, so the array needs no locking.
            var distances = new double[segments.Count];

            System.Threading.Tasks.Parallel.For(0, segments.Count, i =>
            {
                distances[i] = DistanceSegmentPoint(segments[i], point);
            });

            // Min throws on an empty list. IndexOf returns the first match, so among equally close
            // segments the earliest one wins.
            var closestDistance = distances.Min();
            var closestSegmentIndex = Array.IndexOf(distances, closestDistance);

            return (closestDistance, segments[closestSegmentIndex]);
        }

        public static double DistanceSegmentPoint(Model.Map.Shapes.UnitSegment segment, Model.Map.Shapes.UnitPoint point)
        {
            // The closest point is found in plain degree space. Only that pair's distance goes
            // through GetKmDistanceFromWgs84, and multiplying by 1000 gives meters.
            var p = new NetTopologySuite.Geometries.Coordinate(point.Latitude, point.Longitude);

            var p1 = new NetTopologySuite.Geometries.Coordinate(segment.Point1.Latitude, segment.Point1.Longitude);
            var p2 = new NetTopologySuite.Geometries.Coordinate(segment.Point2.Latitude, segment.Point2.Longitude);

            var p3 = new NetTopologySuite.Geometries.LineSegment(p1, p2).ClosestPoint(p);
            // These coordinates hold the latitude in X, so Y goes back in as the longitude.
            return Coordinates.MapCoordinatesHelper.GetKmDistanceFromWgs84(new Model.Map.Shapes.UnitPoint(p.Y, p.X), new Model.Map.Shapes.UnitPoint(p3.Y, p3.X)) * 1000;
        }

        public static Model.Map.Shapes.UnitPoint CenterOfSegment(Model.Map.Shapes.UnitSegment segment)
        {
            // The centroid of a two-point line is its midpoint, so (2, 48) and (4, 50) give (3,
            // 49).
            var p1 = new NetTopologySuite.Geometries.Coordinate(segment.Point1.Longitude, segment.Point1.Latitude);
            var p2 = new NetTopologySuite.Geometries.Coordinate(segment.Point2.Longitude, segment.Point2.Latitude);

            var centroid = new NetTopologySuite.Geometries.LineString(new[]
            { p1, p2 }).Centroid;

            return new Model.Map.Shapes.UnitPoint(centroid.X, centroid.Y);
        }

        public static LanraVel.Common.Model.Map.ProjectionAndDistance ProjectPointOnLineStringAndGetDistance(NetTopologySuite.Geometries.LineString lineString, NetTopologySuite.Geometries.Coordinate point)
        {
            // Both start at the first vertex, so a line with a single coordinate returns that
            // vertex and distance 0, and an empty line makes First throw.
            var projectedPoint = lineString.Coordinates.First();
            var previousPoint = lineString.Coordinates.First();
            var closestPoint = 0d;
            var totalDistance = 0d;

            foreach (var currentPoint in lineString.Coordinates.Skip(1))
            {
                var segmentStart = previousPoint;
                var segmentEnd = currentPoint;

                // Projections are compared by planar distance in coordinate units, while the
                // along-line distance is summed in km. Because of <=, a tie goes to the later
                // segment.
                var projection = new NetTopologySuite.Geometries.LineSegment(segmentStart, segmentEnd).ClosestPoint(point);

                if (point.Distance(projection) <= point.Distance(projectedPoint))
                {
                    projectedPoint = projection;
                    // The distance is the km length of all earlier segments plus the part of this
                    // segment up to the projection. For example, segments of 1 km and 2 km, with
                    // the point projecting halfway onto the second, give 1 + 1 = 2 km.
                    closestPoint = totalDistance + Coordinates.MapCoordinatesHelper.GetKmDistanceFromWgs84(new Model.Map.Shapes.UnitPoint(segmentStart.X, segmentStart.Y), new Model.Map.Shapes.UnitPoint(projection.X, projection.Y));
                }

                // The running total always takes the whole segment, so a later match counts every
                // segment before it in full.
                totalDistance += Coordinates.MapCoordinatesHelper.GetKmDistanceFromWgs84(new Model.Map.Shapes.UnitPoint(segmentStart.X, segmentStart.Y), new Model.Map.Shapes.UnitPoint(segmentEnd.X, segmentEnd.Y));

                previousPoint = currentPoint;
            }

            return new LanraVel.Common.Model.Map.ProjectionAndDistance
            {
                ProjectedPoint = projectedPoint,
                Distance = closestPoint
            };
        }

        public static double GetDistanceFromPointOnWkt(NetTopologySuite.Geometries.LineString lineString, NetTopologySuite.Geometries.Coordinate pointOnWkt)
        {
            // Returns, in km, the full length of every segment before the first one that holds the
            // point, plus the part of that segment up to the point. A shared vertex matches the
            // earlier segment as its end, so it yields that segment's full length.
            double totalDistance = 0;
            var previousPoint = lineString.Coordinates.First();

            foreach (var currentPoint in lineString.Coordinates.Skip(1))
            {
                var segmentStart = previousPoint;
                var segmentEnd = currentPoint;

                var lineSegment = new NetTopologySuite.Geometries.LineSegment(segmentStart, segmentEnd);

                // The match uses a 1e-8 tolerance in coordinate units, so only points computed on
                // the line itself, such as projections from
                // ProjectPointOnLineStringAndGetDistance, are found; any other input ends in the
                // ArgumentException below.
                if (IsPointOnLineSegment(pointOnWkt, lineSegment))
                {
                    totalDistance += Coordinates.MapCoordinatesHelper.GetKmDistanceFromWgs84(new Model.Map.Shapes.UnitPoint(segmentStart.X, segmentStart.Y), new Model.Map.Shapes.UnitPoint(pointOnWkt.X, pointOnWkt.Y));
                    return totalDistance;
                }

                totalDistance += Coordinates.MapCoordinatesHelper.GetKmDistanceFromWgs84(new Model.Map.Shapes.UnitPoint(segmentStart.X, segmentStart.Y), new Model.Map.Shapes.UnitPoint(segmentEnd.X, segmentEnd.Y));
                previousPoint = currentPoint;
            }

            throw new ArgumentException("The point was not found on the wkt");
        }

        private static bool IsPointOnLineSegment(NetTopologySuite.Geometries.Coordinate point, NetTopologySuite.Geometries.LineSegment lineSegment)
        {
            // A point lies on the segment exactly when its distances to the two ends add up to the
            // segment length; any point off the segment makes the sum longer.
            double d1 = lineSegment.P0.Distance(point);
            double d2 = lineSegment.P1.Distance(point);
            double lineLength = lineSegment.Length;

            // Adjust the tolerance as needed for your application
            double epsilon = 1e-8;

            return Math.Abs(d1 + d2 - lineLength) < epsilon;
        }

        public static NetTopologySuite.Geometries.Coordinate GetPointOnWktFromDistance(NetTopologySuite.Geometries.LineString lineString, double distanceInKm)
        {
            // Subtracts each segment's km length from the remaining distance until a segment is at
            // least as long as what remains, then interpolates within that segment. For example,
            // segments of 2 km and 3 km with distanceInKm 4 leave 2 km on the second segment, at
            // fraction 2/3.
            var currentPoint = lineString.Coordinates.First();
            var remainingDistanceInKm = distanceInKm;

            foreach (var nextPoint in lineString.Coordinates.Skip(1))
            {
                var segmentStart = currentPoint;
                var segmentEnd = nextPoint;

                var lineSegment = new NetTopologySuite.Geometries.LineSegment(segmentStart, segmentEnd);

                var segmentDistance = Coordinates.MapCoordinatesHelper.GetKmDistanceFromWgs84(new Model.Map.Shapes.UnitPoint(segmentStart.X, segmentStart.Y), new Model.Map.Shapes.UnitPoint(segmentEnd.X, segmentEnd.Y));

                // A distance of zero or less passes this test on the first segment and is then
                // rejected by GetPointAtDistanceAlongSegment. A distance beyond the total length
                // ends the loop and throws below.
                if (segmentDistance >= remainingDistanceInKm)
                {
                    return GetPointAtDistanceAlongSegment(lineSegment, segmentDistance, remainingDistanceInKm);
                }

                remainingDistanceInKm -= segmentDistance;
                currentPoint = nextPoint;
            }

            throw new ArgumentException("The point was not found on the wkt");
        }

        public static double GetLineStringLengthInKm(NetTopologySuite.Geometries.LineString lineString)
        {
            // A line with one coordinate has length 0, and an empty one makes First throw.
            var previousPoint = lineString.Coordinates.First();
            double totalLengthInKm = 0;

            foreach (var currentPoint in lineString.Coordinates.Skip(1))
            {
                var segmentStart = previousPoint;
                var segmentEnd = currentPoint;

                var segmentDistance = Coordinates.MapCoordinatesHelper.GetKmDistanceFromWgs84(new Model.Map.Shapes.UnitPoint(segmentStart.X, segmentStart.Y), new Model.Map.Shapes.UnitPoint(segmentEnd.X, segmentEnd.Y));
                totalLengthInKm += segmentDistance;

                previousPoint = currentPoint;
            }

            return totalLengthInKm;
        }

        private static NetTopologySuite.Geometries.Coordinate GetPointAtDistanceAlongSegment(NetTopologySuite.Geometries.LineSegment lineSegment, double segmentDistanceInKm, double distanceFromStartInKm)
        {
            // The accepted range is above 0 up to the segment length inclusive, so the segment end
            // can be returned but its start cannot.
            if (distanceFromStartInKm <= 0 || distanceFromStartInKm > segmentDistanceInKm)
            {
                throw new ArgumentException("The distance specified is outside the length of the segment");
            }

            // Interpolation is linear in coordinate space using the km fraction: a fraction of
            // 0.25 between X values 2 and 6 gives 3.
            double fraction = distanceFromStartInKm / segmentDistanceInKm;

            double newX = lineSegment.P0.X + fraction * (lineSegment.P1.X - lineSegment.P0.X);
            double newY = lineSegment.P0.Y + fraction * (lineSegment.P1.Y - lineSegment.P0.Y);

            return new NetTopologySuite.Geometries.Coordinate(newX, newY);
        }
    }
}
