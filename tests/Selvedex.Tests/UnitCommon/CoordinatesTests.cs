/*
 * Checks the coordinate helpers against fixed reference points. The points cover WGS84 to and from
 * the Swiss LV95 and LV03 grids, Lambert 93 and Web Mercator. Further tests cover great-circle
 * distance, a position derived from range and bearing, signed polygon area and the choice of tile
 * zoom.
 */
using System.Collections.Generic;
using Unit.Common.Enum;
using Unit.Common.Model.Map.Shapes;
using Unit.Common.Tools.Map.Coordinates;
using Xunit;

namespace Selvedex.Tests.UnitCommon
{
    public class CoordinatesTests
    {
        [Theory]
        [InlineData(2600000, 1200000)]
        [InlineData(600000, 200000)]
        public void Bern_in_lv95_or_lv03_is_found_in_wgs84(double x, double y)
        {
            // The same helper takes both LV95 and LV03 inputs; the cases use the grids' shared
            // origin at Bern, which must give the same WGS84 point to five decimals.
            var wgs84 = Lv03_95CoordinatesHelper.Lv03_95toWgs84(x, y);

            Assert.Equal(7.43864, wgs84.Longitude, 5);
            Assert.Equal(46.95108, wgs84.Latitude, 5);
        }

        [Fact]
        public void Wgs84_converts_to_lv95_and_lv03_within_a_metre_or_two()
        {
            var lv95 = Lv95CoordinatesHelper.Wgs84ToLv95(7.43864, 46.95108);
            var lv03 = Lv03_95CoordinatesHelper.Wgs84ToLv03(7.43864, 46.95108);

            // Allows two metres either way around the origin in each grid.
            Assert.InRange(lv95.X, 2599998, 2600002);
            Assert.InRange(lv95.Y, 1199998, 1200002);
            Assert.InRange(lv03.X, 599998, 600002);
            Assert.InRange(lv03.Y, 199998, 200002);
        }

        [Fact]
        public void Lambert93_origin_is_at_its_false_easting_and_northing()
        {
            // Lambert 93 maps its origin (3° E, 46.5° N) to false easting 700000 and false
            // northing 6600000; the test checks both directions.
            var lambert = Lambert93CoordinatesHelper.Wgs84ToLambert93(3, 46.5);
            var wgs84 = Lambert93CoordinatesHelper.Lambert93ToWgs84(700000, 6600000);

            Assert.Equal(700000, lambert.X, 3);
            Assert.Equal(6600000, lambert.Y, 3);
            Assert.Equal(3, wgs84.Longitude, 6);
            Assert.Equal(46.5, wgs84.Latitude, 6);
        }

        [Theory]
        [InlineData(Epsg.Lv95)]
        [InlineData(Epsg.Ch1903)]
        [InlineData(Epsg.Lambert93)]
        [InlineData(Epsg.WebMercator)]
        public void Conversion_there_and_back_returns_the_wgs84_point(Epsg system)
        {
            var start = new UnitPoint(7.1, 46.8);

            // Round trip through each system; four decimal places is roughly ten metres of
            // tolerance.
            var back = start.ConvertCoordinates(Epsg.Wgs84, system).ConvertCoordinates(system, Epsg.Wgs84);

            Assert.Equal(start.Longitude, back.Longitude, 4);
            Assert.Equal(start.Latitude, back.Latitude, 4);
        }

        [Theory]
        [InlineData(0, 0, 1)]
        [InlineData(90, 1, 0)]
        [InlineData(-45, -1, 1)]
        [InlineData(135, 1, -1)]
        public void Derived_position_lies_at_the_range_and_bearing(double bearing, int eastSign, int northSign)
        {
            // Bearings in degrees clockwise from north: 0 is north, 90 east, -45 north-west, 135
            // south-east.
            var bern = new UnitPoint(7.43864, 46.95108);

            // 5000 is in metres, since the distance checked next is 5 km.
            var derived = MapCoordinatesHelper.CalculateDerivedPosition(bern, 5000, bearing);

            Assert.Equal(5, MapCoordinatesHelper.GetKmDistanceFromWgs84(bern, derived), 6);
            // Differences are rounded to four decimals first, so due north gives an east sign of 0
            // instead of floating-point noise.
            Assert.Equal(eastSign, System.Math.Sign(System.Math.Round(derived.Longitude - bern.Longitude, 4)));
            Assert.Equal(northSign, System.Math.Sign(System.Math.Round(derived.Latitude - bern.Latitude, 4)));
        }

        [Fact]
        public void One_degree_of_latitude_is_about_111_km()
        {
            // With an Earth radius of 6371 km, one degree is about 111.19 km.
            Assert.InRange(MapCoordinatesHelper.GetKmDistanceFromWgs84(new UnitPoint(7, 46), new UnitPoint(7, 47)), 111.1, 111.3);
        }

        [Fact]
        public void Area_is_positive_counter_clockwise_and_negative_clockwise()
        {
            var square = new List<UnitPoint> { new UnitPoint(0, 0), new UnitPoint(1, 0), new UnitPoint(1, 1), new UnitPoint(0, 1) };
            var reversed = new List<UnitPoint>(square);
            reversed.Reverse();

            // A one-degree square at the equator is about 111.2 × 111.2 ≈ 12360 km²;
            // counter-clockwise order gives a positive area and the reversed ring the negative.
            Assert.InRange(MapCoordinatesHelper.ComputeSignedArea(square), 12300, 12400);
            Assert.InRange(MapCoordinatesHelper.ComputeSignedArea(reversed), -12400, -12300);
        }

        [Theory]
        [InlineData(0, 1)]
        [InlineData(46.9, 0.3)]
        [InlineData(46.9, 40)]
        public void Zoom_is_the_deepest_at_which_the_box_fits_a_tile(double latitude, double boxKm)
        {
            var zoom = MapCoordinatesHelper.GetZoom(latitude, boxKm);

            // A tile is 256 pixels wide. At the chosen zoom the tile must cover the box, and one
            // zoom deeper it must not, so the chosen zoom is the deepest that fits.
            Assert.True(Unit.Common.Tools.Map.MapRenderingBoundingBox.GetMetersPerPixel(latitude, zoom) * 256 >= boxKm * 1000);
            Assert.True(Unit.Common.Tools.Map.MapRenderingBoundingBox.GetMetersPerPixel(latitude, zoom + 1) * 256 < boxKm * 1000);
        }
    }
}
