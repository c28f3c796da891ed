/*
 * Drives UnitMapControl as a page would and records the events a platform wrapper listens to:
 * shape and label collection updates, the handshake of selecting and deselecting, a map click
 * while placing a point, and the envelope reported once a camera move ends. The tests play the
 * wrapper's part themselves by calling InvokeObjectDeselected and InvokeMoveEnded. The event
 * orders they expect are therefore what a wrapper must follow.
 */
using System.Collections.Generic;
using Unit.Client.Common.Map.Control;
using Unit.Common.Framework;
using Unit.Common.Model.Map;
using Unit.Common.Model.Map.MapElements;
using Unit.Common.Model.Map.MapObjects;
using Unit.Common.Model.Map.Shapes;
using Xunit;

namespace Selvedex.Tests.UnitClientCommon
{
    /// <summary>
    /// The map control as the pages and the Android wrapper see it.
    /// </summary>
    public class MapControlTests
    {
        /// <summary>
        /// Listing IMapShape again on this class maps that interface's members to the new Number
        /// and Name below, which is how the labels get "12" and "Spring".
        /// </summary>
        private class NamedShape : MapWktObject, IMapShape
        {
            public NamedShape(IShape shape, string number, string name) : base(shape)
            {
                Number = number;
                Name = name;
            }

            public new string Number { get; }
            public new string Name { get; }
        }

        [Fact]
        public void Shape_updates_reach_the_wrapper_with_their_labels()
        {
            var map = new UnitMapControl();
            var shapeEvents = new List<NotifyCollectionUpdatedEventArgs<IMapShape>>();
            var labelEvents = new List<string>();
            map.MapShapesCollectionChanged += (s, e) => shapeEvents.Add(e);
            // Each label event becomes a short string: a clear, the text of the first added label,
            // or the text of the first removed one.
            map.MapLabelsCollectionChanged += (s, e) => labelEvents.Add(
                e.IsCleared ? "cleared" : e.NewItems != null ? "added " + e.NewItems[0].Text : "removed " + e.OldItems[0].Text);
            var point = new NamedShape(new UnitPoint(7.4, 46.9), "12", "Spring");

            // Add, add the same shape again, remove, then clear all; each step is expected to
            // raise exactly one shape event, checked by index below.
            map.UpdateMapShapes(new List<IMapShape> { point });
            map.UpdateMapShapes(new List<IMapShape> { point });
            map.UpdateMapShapes(mapShapesToRemove: new List<IMapShape> { point });
            map.RemoveAllShapes();

            Assert.Same(point, Assert.Single(shapeEvents[0].NewItems));
            // Added again with the same Id: replaced, so the wrapper removes and redraws it.
            Assert.Same(point, Assert.Single(shapeEvents[1].NewItems));
            Assert.Same(point, Assert.Single(shapeEvents[1].OldItems));
            Assert.Same(point, Assert.Single(shapeEvents[2].OldItems));
            Assert.True(shapeEvents[3].IsCleared);
            Assert.Empty(map.MapShapes);
            // Labels follow the shapes: the second add removes and re-adds the label, and the
            // clear is reported as a single "cleared". The text joins Number and Name with " - ".
            Assert.Equal(new[] { "added 12 - Spring", "removed 12 - Spring", "added 12 - Spring", "removed 12 - Spring", "cleared" }, labelEvents);
        }

        /// <summary>
        /// NameAndNr joins number and name, Name keeps only the name, and None gives no label at
        /// all.
        /// </summary>
        [Theory]
        [InlineData(MapLabelMode.NameAndNr, "12 - Spring")]
        [InlineData(MapLabelMode.Name, "Spring")]
        [InlineData(MapLabelMode.None, null)]
        public void Labels_follow_the_label_mode(MapLabelMode mode, string text)
        {
            var map = new UnitMapControl();
            var line = new UnitPolyline(new List<UnitPoint> { new UnitPoint(7.0, 46.0), new UnitPoint(7.2, 46.4) });
            var shape = new NamedShape(line, "12", "Spring");
            map.UpdateMapShapes(new List<IMapShape> { shape });

            map.MapLabelMode = mode;

            if (text == null)
            {
                Assert.Empty(map.MapLabels);
                return;
            }
            IMapLabel label = Assert.Single(map.MapLabels);
            // The label carries the shape's Id and sits between the two points: longitude (7.0 +
            // 7.2) / 2 = 7.1, latitude (46.0 + 46.4) / 2 = 46.2.
            Assert.Equal((shape.Id, text, 46.2, 7.1), (label.Id, label.Text, label.Latitude, label.Longitude));
        }

        [Fact]
        public void Selecting_a_shape_deselects_the_previous_one_first()
        {
            var map = new UnitMapControl();
            var first = new MapWktObject(new UnitPoint(7.4, 46.9));
            var second = new MapWktObject(new UnitPoint(7.5, 46.9));
            var log = new List<string>();
            // Logs which shape is being selected and whether SelectedMapShape already points at it
            // when the event fires.
            map.MapSelectingShape += (s, e) => log.Add($"selecting {(e == first ? 1 : 2)} {map.SelectedMapShape == e}");
            // The wrapper redraws the shape as not selected, then reports it back.
            map.MapDeselectingShape += (s, e) =>
            {
                // SelectedMapShape is expected to be null already when deselecting fires; the
                // report back through InvokeObjectDeselected is what raises MapShapeDeselected.
                log.Add($"deselecting {(e == first ? 1 : 2)} {map.SelectedMapShape == null}");
                map.InvokeObjectDeselected(e);
            };
            map.MapShapeDeselected += (s, e) => log.Add("deselected");

            map.SelectMapShape(first);
            map.SelectMapShape(second);
            // Selecting null only deselects the current shape, so the log ends with the second
            // shape's deselection and no further selecting entry.
            map.SelectMapShape(null);

            // Before the second shape is selected, the first one goes through its whole
            // deselection.
            Assert.Equal(new[] { "selecting 1 True", "deselecting 1 True", "deselected", "selecting 2 True", "deselecting 2 True", "deselected" }, log);
            Assert.Null(map.SelectedMapShape);
        }

        [Fact]
        public void Map_click_while_placing_a_point_clears_the_selection_and_is_relayed()
        {
            // Placing-point mode, with WKT edition switched on, and a shape selected before the
            // click.
            var map = new UnitMapControl { InteractionMode = MapInteractionMode.PlacingPoint };
            map.ToggleWktEdition(true);
            var shape = new MapWktObject(new UnitPoint(7.4, 46.9), true);
            map.UpdateMapShapes(new List<IMapShape> { shape });
            map.SelectMapShape(shape);
            var clicked = 0;
            map.UnitMapClicked += (s, e) => clicked++;

            // Position takes latitude first, then longitude. The click is expected to clear the
            // selection and to raise UnitMapClicked once.
            map.SendMapClicked(new Xamarin.Forms.Maps.Position(46.8, 7.3));

            Assert.Null(map.SelectedMapShape);
            Assert.Equal(1, clicked);
        }

        [Fact]
        public void Envelope_set_by_code_comes_back_when_the_camera_settles()
        {
            var map = new UnitMapControl();
            MapExtent moved = null;
            var movingByCode = false;
            // IsMovingToRegion is read inside the handler, where it is expected to be true for a
            // move started by code.
            map.MapMoved += (s, e) => { moved = e; movingByCode = map.IsMovingToRegion; };

            // MapExtent takes MinX, MinY, MaxX, MaxY: here longitudes 7 to 8 and latitudes 46 to
            // 47, as checked below.
            map.SetEnvelope(new MapExtent(7.0, 46.0, 8.0, 47.0));
            // Plays the wrapper reporting that the camera settled: MapMoved fires during this
            // call, and the flag is cleared afterwards.
            map.InvokeMoveEnded();

            Assert.True(movingByCode);
            Assert.False(map.IsMovingToRegion);
            Assert.Equal((7.0, 46.0, 8.0, 47.0), (moved.MinX, moved.MinY, moved.MaxX, moved.MaxY));
        }
    }
}
