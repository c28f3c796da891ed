/*
 * Exercises the WKT editor extension of UnitMapControl the way a user would. Each test builds a
 * map in a given interaction mode, centres it on a start point and turns WKT edition on. It then
 * places positions by moving the map centre to each spot and calling PlaceNewPosition, and ends
 * placing with validate (true) or cancel (false). Tests that edit an existing shape first put it
 * on the map, select it and add one vertex pin per geopath point, as the wrapper does. They then
 * select a pin before extending or deleting, and check the resulting shapes, the selection, the
 * raised events and the WKT.
 */
using System.Collections.Generic;
using System.Linq;
using Unit.Client.Common.Map.Control;
using Unit.Client.Common.Map.Control.Pin;
using Unit.Common.Model.Map.MapElements;
using Unit.Common.Model.Map.Shapes;
using Unit.Common.Tools.Map;
using Xunit;

namespace Selvedex.Tests.UnitClientCommon
{
    /// <summary>
    /// The editor extension as SelvedexMapControl drives it: the user pans the map so that the
    /// sight is on a spot, places a position there, and validates or cancels.
    /// </summary>
    public class WktEditorTests
    {
        /// <summary>
        /// Returns a map already in WKT edition and centred on the first point most tests place.
        /// The interaction mode is set in the initializer, before edition is turned on.
        /// </summary>
        private static UnitMapControl NewEditingMap(MapInteractionMode mode)
        {
            var map = new UnitMapControl { InteractionMode = mode };
            map.MoveTo(new UnitPoint(7.40, 46.90), true);
            map.ToggleWktEdition(true);
            return map;
        }

        /// <summary>
        /// Positions are placed in the order given, and that order is the vertex order the
        /// assertions check. The map is moved to each spot before placing, so the new position is
        /// taken where the map is centred.
        /// </summary>
        private static void PlaceAt(UnitMapControl map, params (double lon, double lat)[] positions)
        {
            foreach (var (lon, lat) in positions)
            {
                map.MoveTo(new UnitPoint(lon, lat));
                map.WktEditorExtension.PlaceNewPosition();
            }
        }

        /// <summary>
        /// Shows the shape selected; the vertex pins are what the wrapper adds when it draws it.
        /// </summary>
        private static List<DrawingPin> ShowSelected(UnitMapControl map, IMapShape shape, List<UnitPoint> geopath)
        {
            map.UpdateMapShapes(new List<IMapShape> { shape });
            map.SelectMapShape(shape);
            // Xamarin Position takes latitude first and UnitPoint takes longitude first, hence the
            // swapped order. Pin i matches geopath vertex i, which the tests rely on when they
            // select pins[1].
            geopath.ForEach(p => map.WktEditorExtension.SelectedShapePositions.Add(new DrawingPin(new Xamarin.Forms.Maps.Position(p.Latitude, p.Longitude))));
            // Returns the extension's own list, so the pins the tests select are the ones the
            // extension holds.
            return map.WktEditorExtension.SelectedShapePositions;
        }

        [Theory]
        [InlineData(MapInteractionMode.AreaCreation)]
        [InlineData(MapInteractionMode.MultiPoly)]
        public void Placed_positions_close_into_a_polygon_selected_for_editing(MapInteractionMode mode)
        {
            var map = NewEditingMap(mode);
            List<IMapShape> reported = null;
            // Keeps the last list reported; it stays null if the event is never raised.
            map.MapShapesUpdated += (s, shapes) => reported = shapes;

            map.WktEditorExtension.StartPlaceNewPositions(true);
            // Three corners make a triangle; the first one is the map's start point.
            PlaceAt(map, (7.40, 46.90), (7.41, 46.90), (7.41, 46.91));
            map.WktEditorExtension.EndPlaceNewPositions(true);

            IMapShape shape = Assert.Single(map.MapShapes);
            Assert.True(shape.IsEditing);
            Assert.Same(shape, map.SelectedMapShape);
            Assert.Same(shape, Assert.Single(reported));
            Assert.Equal(3, Assert.Single(shape.Polygons).Geopath.Count);
            // Validating must clear the positions placed during drawing.
            Assert.Empty(map.WktEditorExtension.DrawingPositions);
            // The ring is kept open and written closed.
            Assert.Equal("POLYGON ((7.4 46.9, 7.41 46.9, 7.41 46.91, 7.4 46.9))",
                WktConverter.GetWkt(MapShapeHelper.GetShapes(shape)));
        }

        [Fact]
        public void Placed_positions_become_a_line_in_line_mode()
        {
            var map = NewEditingMap(MapInteractionMode.LineCreation);

            map.WktEditorExtension.StartPlaceNewPositions(true);
            PlaceAt(map, (7.40, 46.90), (7.41, 46.91));
            map.WktEditorExtension.EndPlaceNewPositions(true);

            // In line mode, two placed positions are enough for a valid polyline.
            UnitPolyline line = Assert.Single(Assert.Single(map.MapShapes).Polylines);
            Assert.Equal(new[] { new UnitPoint(7.40, 46.90), new UnitPoint(7.41, 46.91) }, line.Geopath);
            Assert.True(line.IsValid());
        }

        [Fact]
        public void Point_mode_takes_the_map_centre_without_placed_positions()
        {
            // With the mode None, validating yields a single point instead of a polygon or line.
            var map = NewEditingMap(MapInteractionMode.None);

            map.WktEditorExtension.StartPlaceNewPositions(true);
            // No position is placed; the test expects the map centre at validation time to become
            // the point.
            map.MoveTo(new UnitPoint(7.45, 46.95));
            map.WktEditorExtension.EndPlaceNewPositions(true);

            IMapShape shape = Assert.Single(map.MapShapes);
            Assert.Equal((7.45, 46.95), (shape.Longitude, shape.Latitude));
            Assert.Empty(shape.Polygons);
        }

        [Fact]
        public void Undo_removes_the_last_placed_position_only()
        {
            var map = NewEditingMap(MapInteractionMode.Poly);
            var extension = map.WktEditorExtension;
            var deleted = new List<DrawingPin>();
            // Collects every pin the extension reports as deleted, so the test can check that undo
            // reports exactly one pin, the last one.
            extension.DrawingPinDeleted += (s, pin) => deleted.Add(pin);

            extension.StartPlaceNewPositions(true);
            PlaceAt(map, (7.40, 46.90), (7.41, 46.90), (7.41, 46.91));
            var last = extension.DrawingPositions.Last();
            extension.UndoPlaceNewPosition();

            Assert.Same(last, Assert.Single(deleted));
            Assert.Equal(2, extension.DrawingPositions.Count);
            // The drawing shape's geopath must shrink together with the placed positions, keeping
            // the first two in order.
            Assert.Equal(new[] { new UnitPoint(7.40, 46.90), new UnitPoint(7.41, 46.90) }, extension.DrawingShape.Geopath);
        }

        [Fact]
        public void Cancelling_the_placing_adds_no_shape()
        {
            var map = NewEditingMap(MapInteractionMode.Poly);

            map.WktEditorExtension.StartPlaceNewPositions(true);
            PlaceAt(map, (7.40, 46.90), (7.41, 46.90), (7.41, 46.91));
            // Cancelling must discard the three positions: no shape is added, the drawing geopath
            // is emptied and placing mode ends.
            map.WktEditorExtension.EndPlaceNewPositions(false);

            Assert.Empty(map.MapShapes);
            Assert.Empty(map.WktEditorExtension.DrawingShape.Geopath);
            Assert.False(map.WktEditorExtension.IsPlacingPoint);
        }

        [Fact]
        public void Extending_a_line_from_its_last_vertex_appends_the_placed_positions()
        {
            var map = NewEditingMap(MapInteractionMode.DescribingLine);
            var line = new UnitPolyline(new List<UnitPoint> { new UnitPoint(7.40, 46.90), new UnitPoint(7.41, 46.90) });
            var pins = ShowSelected(map, new MapWktObject(line, true), line.Geopath);

            // Selects the last of the two vertices, so the positions placed next extend the line
            // from its end.
            map.WktEditorExtension.InvokePositionSelecting(pins[1]);
            map.WktEditorExtension.StartPlaceNewPositions(false);
            PlaceAt(map, (7.42, 46.91));
            map.WktEditorExtension.EndPlaceNewPositions(true);

            // Asserts on the original UnitPolyline instance, so the new vertex must be appended to
            // that object rather than to a copy.
            Assert.Equal(new[] { new UnitPoint(7.40, 46.90), new UnitPoint(7.41, 46.90), new UnitPoint(7.42, 46.91) }, line.Geopath);
        }

        /// <summary>
        /// Cases: from four vertices, deleting one leaves a triangle and the shape stays (1 shape).
        /// From three, the whole shape is removed (0 shapes). In both cases the polygon object ends
        /// with three vertices.
        /// </summary>
        [Theory]
        [InlineData(4, 1)]
        [InlineData(3, 0)]
        public void Deleting_a_vertex_never_leaves_a_polygon_under_three(int vertices, int shapesLeft)
        {
            var map = NewEditingMap(MapInteractionMode.Poly);
            // Take(vertices) keeps the first three or all four corners of the square.
            var ring = new[] { (7.40, 46.90), (7.41, 46.90), (7.41, 46.91), (7.40, 46.91) }.Take(vertices).Select(p => new UnitPoint(p.Item1, p.Item2)).ToList();
            var polygon = new UnitPolygon(ring);
            var pins = ShowSelected(map, new MapWktObject(polygon, true), ring);
            List<IMapShape> reported = null;
            map.MapShapesUpdated += (s, shapes) => reported = shapes;

            map.WktEditorExtension.InvokePositionSelecting(pins[1]);
            map.WktEditorExtension.DeleteSelectedPoint();

            Assert.Equal(shapesLeft, map.MapShapes.Count);
            // Deleting must raise MapShapesUpdated in both cases; otherwise reported is still null
            // here.
            Assert.Equal(shapesLeft, reported.Count);
            // A triangle is removed whole rather than cut down to two vertices.
            Assert.Equal(3, polygon.Geopath.Count);
        }
    }
}
