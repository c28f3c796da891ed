/*
 * Checks WKT handling: reading WKT into shapes and writing it back, the multi type chosen for
 * several shapes, conversion from WGS84 to LV95, and measurements of points against polygons,
 * segments and lines. Some tests parse WKT with NetTopologySuite's WKTReader, either to compare
 * geometry and point counts or to pass line strings to WktHelper.
 */
using System;
using System.Collections.Generic;
using Unit.Common.Enum;
using Unit.Common.Model.Map.Shapes;
using Unit.Common.Tools.Map;
using Xunit;

namespace Selvedex.Tests.UnitCommon
{
    public class WktTests
    {
        [Theory]
        [InlineData("POINT (7.43864 46.95108)")]
        [InlineData("LINESTRING (7 46, 7.1 46.1, 7.2 46)")]
        [InlineData("POLYGON ((7 46, 7.1 46, 7.1 46.1, 7 46))")]
        [InlineData("MULTIPOLYGON (((7 46, 7.1 46, 7.1 46.1, 7 46)), ((8 47, 8.1 47, 8.1 47.1, 8 47)))")]
        [InlineData("GEOMETRYCOLLECTION (LINESTRING (7 46, 7.1 46.1), POLYGON ((8 47, 8.1 47, 8.1 47.1, 8 47)))")]
        public void Shapes_read_from_wkt_write_back_the_same_wkt(string wkt)
        {
            // The written text must match the input exactly, spacing and number format included,
            // for each WKT type listed.
            Assert.Equal(wkt, WktConverter.GetWkt(WktConverter.GetShapes(wkt)));
        }

        [Fact]
        public void Polygon_ring_is_read_open_and_point_is_longitude_first()
        {
            // The closing point that repeats the first is dropped, so four WKT coordinates give
            // three geopath points.
            var polygon = WktConverter.GetPolygon("POLYGON ((7 46, 7.1 46, 7.1 46.1, 7 46))");
            var point = WktConverter.GetPoint("POINT (7.43864 46.95108)");

            Assert.Equal(3, polygon.Geopath.Count);
            // X is the first WKT number, the longitude, and Y is the latitude.
            Assert.Equal(new UnitPoint(7.43864, 46.95108), point);
        }

        [Theory]
        [InlineData(2, 0, 0, "MULTIPOLYGON")]
        [InlineData(0, 2, 0, "MULTILINESTRING")]
        [InlineData(0, 0, 2, "MULTIPOINT")]
        [InlineData(1, 0, 1, "GEOMETRYCOLLECTION")]
        public void Several_shapes_give_the_matching_multi_type(int polygons, int polylines, int points, string expectedType)
        {
            var shapes = new List<IShape>();
            // Each loop adds shapes of one kind. Two of one kind give its MULTI type, and one
            // polygon with one point gives GEOMETRYCOLLECTION.
            for (var i = 0; i < polygons; i++)
            {
                shapes.Add(new UnitPolygon(new List<UnitPoint> { new UnitPoint(i, 0), new UnitPoint(i + 1, 0), new UnitPoint(i, 1) }));
            }
            for (var i = 0; i < polylines; i++)
            {
                shapes.Add(new UnitPolyline(new List<UnitPoint> { new UnitPoint(i, 0), new UnitPoint(i, 1) }));
            }
            for (var i = 0; i < points; i++)
            {
                shapes.Add(new UnitPoint(i, i));
            }

            // Only the type word and the space after it are compared.
            Assert.StartsWith(expectedType + " ", WktConverter.GetWkt(shapes));
        }

        [Fact]
        public void Single_polyline_is_refused_when_the_wkt_holds_two()
        {
            // Two members are refused with ArgumentException when a single polyline is asked for.
            Assert.Throws<ArgumentException>(() => WktConverter.GetPolyline("MULTILINESTRING ((7 46, 7.1 46.1), (8 47, 8.1 47.1))"));
        }

        [Fact]
        public void Wkt_point_converts_from_wgs84_to_lv95()
        {
            // The reference point of the LV95 grid, so the result must lie within 2 m of E 2 600
            // 000, N 1 200 000.
            var wkt = WktHelper.ConvertWkt("POINT (7.43864 46.95108)", Epsg.Wgs84, Epsg.Lv95);

            var lv95 = WktConverter.GetPoint(wkt);
            Assert.InRange(lv95.X, 2599998, 2600002);
            Assert.InRange(lv95.Y, 1199998, 1200002);
        }

        [Theory]
        [InlineData("POLYGON ((7 46, 7.1 46, 7.1 46.1, 7 46.1, 7 46), (7.02 46.02, 7.04 46.02, 7.04 46.04, 7.02 46.02))")]
        [InlineData("MULTIPOLYGON (((7 46, 7.1 46, 7.1 46.1, 7 46.1, 7 46), (7.02 46.02, 7.04 46.02, 7.04 46.04, 7.02 46.02)), ((8 47, 8.1 47, 8.1 47.1, 8 47)))")]
        [InlineData("GEOMETRYCOLLECTION (POINT (7 46), LINESTRING (7 46, 7.1 46.1))")]
        [InlineData("GEOMETRYCOLLECTION (POINT (7 46), POINT (7.1 46.1))")]
        public void Wkt_converts_every_ring_and_member_of_the_shape(string wkt)
        {
            // Counts of geometries and points must match after conversion, so holes of polygons
            // and each member of a collection are converted.
            var source = new NetTopologySuite.IO.WKTReader().Read(wkt);

            var converted = new NetTopologySuite.IO.WKTReader().Read(WktHelper.ConvertWkt(wkt, Epsg.Wgs84, Epsg.Lv95));

            Assert.Equal(source.NumGeometries, converted.NumGeometries);
            Assert.Equal(source.NumPoints, converted.NumPoints);
        }

        [Theory]
        [InlineData(7.05, 46.05, true)]
        [InlineData(7.2, 46.05, false)]
        [InlineData(7.1, 46.05, false)]
        public void Point_is_inside_only_in_the_interior(double longitude, double latitude, bool expected)
        {
            // 7.05 lies inside and 7.2 lies east of the square. 7.1 lies on its east edge and
            // counts as not inside.
            Assert.Equal(expected, WktHelper.IsPointInsideWkt("POLYGON ((7 46, 7.1 46, 7.1 46.1, 7 46.1, 7 46))", new UnitPoint(longitude, latitude)));
        }

        [Fact]
        public void Segment_distance_is_measured_in_metres_on_the_ground()
        {
            // A north-south segment at 7° E and a point 0.01° east of it, at 47° N: about 758 m.
            var segment = new UnitSegment(new UnitPoint(7, 47), new UnitPoint(7, 47.1));

            var distance = WktHelper.DistanceSegmentPoint(segment, new UnitPoint(7.01, 47.05));

            Assert.InRange(distance, 750, 765);
        }

        [Fact]
        public void Point_found_at_a_distance_along_a_line_lies_at_that_distance()
        {
            var line = (NetTopologySuite.Geometries.LineString)new NetTopologySuite.IO.WKTReader().Read("LINESTRING (7 46, 7.1 46, 7.1 46.1)");

            // Distances use the unit of GetLineStringLengthInKm. Reading the distance back at the
            // found point must give 10 to six decimals, and asking for one more than the length
            // throws.
            var point = WktHelper.GetPointOnWktFromDistance(line, 10);

            Assert.Equal(10, WktHelper.GetDistanceFromPointOnWkt(line, point), 6);
            Assert.Throws<ArgumentException>(() => WktHelper.GetPointOnWktFromDistance(line, WktHelper.GetLineStringLengthInKm(line) + 1));

            // Nearest to the middle of the first segment, then nearer still to the third.
            line = (NetTopologySuite.Geometries.LineString)new NetTopologySuite.IO.WKTReader().Read("LINESTRING (7 46, 7.1 46, 7.1 46.1, 7 46.1)");
            var projection = WktHelper.ProjectPointOnLineStringAndGetDistance(line, new NetTopologySuite.Geometries.Coordinate(7.05, 46.09));
            // The distance returned with the projection must equal the distance measured along the
            // line to the projected point.
            Assert.Equal(WktHelper.GetDistanceFromPointOnWkt(line, projection.ProjectedPoint), projection.Distance, 6);
        }
    }
}
