/*
 * Checks map geometry helpers. MapExtent sorts its corners and grows by percentages, and a
 * rendering box built from one point gets a default size. The LV95 box string lists corners in
 * min-then-max order, and a WMS tile URL carries the tile's Web Mercator box.
 */
using System;
using Unit.Common.Model.Map;
using Unit.Common.Model.Map.Layers.Tile;
using Unit.Common.Model.Map.Shapes;
using Unit.Common.Tools.Map;
using Xunit;

namespace Selvedex.Tests.UnitCommon
{
    public class MapExtentAndBoxTests
    {
        [Theory]
        [InlineData(6, 45, 10, 48)]
        [InlineData(6, 48, 10, 45)]
        [InlineData(10, 45, 6, 48)]
        public void Extent_corners_are_sorted_whatever_the_order_given(double x1, double y1, double x2, double y2)
        {
            // All three corner orders must give the same sorted extent, and the centre is the
            // midpoint (8, 46.5).
            var extent = new MapExtent(x1, y1, x2, y2);

            Assert.Equal((6d, 45d, 10d, 48d), (extent.MinX, extent.MinY, extent.MaxX, extent.MaxY));
            Assert.Equal((8d, 46.5d), (extent.CenterX, extent.CenterY));
        }

        [Fact]
        public void Percent_offset_grows_each_side_by_its_share_of_the_span()
        {
            var extent = new MapExtent(0, 0, 10, 20);

            // Width 10 and height 20: left and right grow by 5% of 10 = 0.5, bottom by 25% of 20 =
            // 5, top by 10% of 20 = 2, giving (-0.5, -5, 10.5, 22).
            extent.ApplyPercentOffset(topOffset: 10, leftOffset: 5, bottomOffset: 25, rightOffset: 5);

            Assert.Equal((-0.5, -5d, 10.5, 22d), (extent.MinX, extent.MinY, extent.MaxX, extent.MaxY));
        }

        [Fact]
        public void Single_point_gets_the_default_square_box()
        {
            var bern = new UnitPoint(7.43864, 46.95108);

            // Centre and both corners are the same point, so the box has no extent of its own and
            // must fall back to a square of about 291 m.
            var box = new MapRenderingBoundingBox(bern, new UnitPoint(7.43864, 46.95108), new UnitPoint(7.43864, 46.95108));

            Assert.InRange(box.BoxWidthMeters, 290, 293);
            Assert.InRange(box.BoxHeightMeters, 290, 293);
        }

        [Fact]
        public void Lv95_box_of_a_rendering_box_is_min_then_max()
        {
            var box = new MapRenderingBoundingBox(new UnitPoint(7.43864, 46.95108), new UnitPoint(7.43, 46.96), new UnitPoint(7.45, 46.94));

            // The box string is comma separated and parsed with the invariant culture, in the
            // order minX, minY, maxX, maxY; the grid origin at Bern must fall strictly inside.
            var corners = Array.ConvertAll(BoundingBoxHelper.GetLv95BoundingBox(box).Split(','), s => double.Parse(s, System.Globalization.CultureInfo.InvariantCulture));

            Assert.True(corners[0] < 2600000 && 2600000 < corners[2]);
            Assert.True(corners[1] < 1200000 && 1200000 < corners[3]);
        }

        [Fact]
        public void Wms_tile_url_carries_the_web_mercator_box_of_the_tile()
        {
            var provider = new WmsTileUrlProvider(new WmsLayer { BaseUrl = "http://wms.example/map", ActivatedLayers = "a, b" });

            // Tile 0/0 at zoom 0 covers the whole Web Mercator world, ±20037508.34 m, so the box
            // starts at the minimum.
            var query = provider.GetMapUri(0, 0, 0).Query;

            Assert.Contains("BBOX=-20037508.34", query);
            Assert.Contains(",20037508.34", query);
            // Compared without regard to case, so either casing of the CRS value passes.
            Assert.Contains("CRS=EPSG:3857", query, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Minimal layer for the provider; the test sets only BaseUrl and ActivatedLayers.
        /// </summary>
        private class WmsLayer : ITileWmsLayer
        {
            public Guid Id { get; set; }
            public string LayerName { get; set; }
            public TileLayerType TileType => TileLayerType.WmsTile;
            public string Order { get; set; }
            public string BaseUrl { get; set; }
            public string BaseUrlParameters { get; set; }
            public string ActivatedLayers { get; set; }
            public string ImageFormat { get; set; }
        }
    }
}
