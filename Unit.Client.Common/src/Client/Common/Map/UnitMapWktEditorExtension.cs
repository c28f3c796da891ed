/*
 * Edits map shapes held by an ISelectionMapExtension: single points, polylines and polygons. The
 * map's visible center acts as the cursor. It keeps a selected vertex or segment of the selected
 * shape, a draft of newly placed pins (DrawingPositions, mirrored in DrawingShape.Geopath) and
 * flags for the current edit. Callers pair a Start call with its End call
 * (StartEditSelectedPoint/EndEditSelectedPoint, StartPlaceNewPositions/EndPlaceNewPositions).
 * Confirmed edits are written into the selected shape's geopaths. Then _crossMap is asked to
 * reselect and publish the shapes. Most state changes are reported through the events declared at
 * the top.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Unit.Client.Common.Map.Control;
using Unit.Client.Common.Map.Control.MapExtensions;
using Unit.Client.Common.Map.Control.Pin;
using Unit.Common.Enum;
using Unit.Common.Model.Map;
using Unit.Common.Model.Map.MapElements;
using Unit.Common.Model.Map.Shapes;
using Unit.Common.Tools.Map;
using Xamarin.Forms.Maps;
#pragma warning disable CS0618 // Le type ou le membre est obsolète

namespace Unit.Client.Common.Map
{
    /// <summary>
    /// Every method reads shape, mode and center state from the wrapped map extension, so the
    /// instance keeps no copy of the shapes themselves.
    /// </summary>
    public class UnitMapWktEditorExtension
    {
        // Events
        // Map
        public event EventHandler EditionShapesCleared;

        // Drawing
        public event EventHandler<bool> IsPlacingPointChanged;
        public event EventHandler<bool> IsSelectedShapeValidChanged;
        public event EventHandler<bool> IsSelectedPointAtExtremityChanged;
        public event EventHandler<bool> IsCreatingNewShapeChanged;

        public event EventHandler<DrawingPin> ShapePositionSelecting;
        public event EventHandler<int> ShapePositionSelected;
        public event EventHandler ShapePositionDeselecting;
        public event EventHandler<UnitSegment> ShapeSegmentSelecting;
        public event EventHandler ShapeSegmentSelected;
        public event EventHandler ShapeSegmentDeselecting;
        public event EventHandler<DrawingPin> DrawingPinAdded;
        public event EventHandler<DrawingPin> DrawingPinDeleted;
        public event EventHandler<DrawingPin> DrawingPinUpdated;
        public event EventHandler DrawingPinCleared;
        public event EventHandler<DrawingPin> PinDeleted;
        public event EventHandler<IGeopathMapElement> DrawingElementUpdated;
        public event EventHandler<List<UnitPoint>> DrawingPositionsUpdating;
        public event EventHandler DrawingShapeClearing;
        public event EventHandler<UnitPolyline> PreviewShapeUpdated;
        public event EventHandler PreviewShapeCleared;
        // Fields
        private readonly ISelectionMapExtension _crossMap;

        /// <summary>
        /// Setting true subscribes OnMapMoved, so the preview follows each map move. Setting false
        /// unsubscribes it and tells listeners to drop the preview.
        /// </summary>
        private bool _isPlacingPrevisualtionActivated;
        public bool IsPlacingPrevisualtionActivated
        {
            get => _isPlacingPrevisualtionActivated;
            set
            {
                _isPlacingPrevisualtionActivated = value;
                if (IsPlacingPrevisualtionActivated)
                {
                    _crossMap.MapMoved += OnMapMoved;
                }
                else
                {
                    _crossMap.MapMoved -= OnMapMoved;
                    PreviewShapeCleared?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// A multi-polygon is drawn one polygon at a time, so MultiPoly is handled as
        /// DrawingPolygon here.
        /// </summary>
        public MapInteractionMode InteractionMode
        {
            get => _crossMap.InteractionMode == MapInteractionMode.MultiPoly ? MapInteractionMode.DrawingPolygon : _crossMap.InteractionMode;
            set => _crossMap.InteractionMode = value;
        }

        /// <summary>
        /// Serves as the cursor position: new pins, moved vertices and preview lines all take this
        /// visible center.
        /// </summary>
        public Position AccurateVisibleCoordinate
        {
            get => _crossMap.VisibleCenter;
            set => _crossMap.VisibleCenter = value;
        }

        public ObservableCollection<IMapShape> MapShapes => _crossMap.MapShapes;
        public IMapShape SelectedMapShape => _crossMap.SelectedMapShape;
        /// <summary>
        /// Pins for the selected shape's vertices; the class reads this list but never fills it. An
        /// index into it is used directly as an index into the shape's geopath when moving,
        /// deleting or splitting, so its order must match the geopath order.
        /// </summary>
        public List<DrawingPin> SelectedShapePositions { get; } = new List<DrawingPin>();

        /// <summary>
        /// -1 means no vertex is selected. The setter also raises
        /// IsSelectedPointAtExtremityChanged.
        /// </summary>
        private int _selectedShapePositionIndex = -1;

        public int SelectedShapePositionIndex
        {
            get => _selectedShapePositionIndex;
            set
            {
                _selectedShapePositionIndex = value;
                UpdateIsSelectedPointAtExtremity();
            }
        }

        /// <summary>
        /// Null when no segment is selected; otherwise holds two indexes into
        /// SelectedShapePositions.
        /// </summary>
        public Tuple<int, int> SelectedShapeSegmentIndexes { get; private set; }

        public DrawingPin EditedDrawingPoint { get; set; }

        public IGeopathMapElement DrawingShape { get; set; }

        /// <summary>
        /// Pins of the current draft. UpdateDrawingShapeWith keeps them index-aligned with
        /// DrawingShape.Geopath.
        /// </summary>
        public List<DrawingPin> DrawingPositions { get; } = new List<DrawingPin>();


        /// <summary>
        /// Polygons are rings, so they have no extremity. For a polyline with 4 vertices, index 0
        /// or 3 gives true and 1 or 2 gives false. With no vertices it is always false.
        /// </summary>
        public bool IsSelectedDrawingPinAtExtremityOfWkt =>
            InteractionMode != MapInteractionMode.DrawingPolygon && SelectedShapePositions.Count > 0 &&
            (SelectedShapePositionIndex == 0 ||
             SelectedShapePositionIndex == SelectedShapePositions.Count - 1);

        /// <summary>
        /// Polyline needs at least 2 vertices and polygon at least 3. Free drawing and position
        /// selection are always valid except while a point is being placed.
        /// </summary>
        public bool IsSelectedShapeValid
        {
            get
            {
                if (IsPlacingPoint)
                {
                    return false;
                }

                if (InteractionMode == MapInteractionMode.Drawing
                    || InteractionMode == MapInteractionMode.SelectingPosition
                    || (InteractionMode == MapInteractionMode.DrawingPolyline && SelectedShapePositions.Count > 1)
                    || (InteractionMode == MapInteractionMode.DrawingPolygon && SelectedShapePositions.Count > 2))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// True only when both indexes fall inside SelectedShapePositions; ElementAtOrDefault
        /// yields null for an index outside the list.
        /// </summary>
        public bool IsSelectedSegmentValid
        {
            get
            {
                if (SelectedShapeSegmentIndexes != null)
                {
                    return SelectedShapePositions?.ElementAtOrDefault(SelectedShapeSegmentIndexes.Item1) != null
                           && SelectedShapePositions?.ElementAtOrDefault(SelectedShapeSegmentIndexes.Item2) != null;
                }

                return false;
            }
        }

        private bool _isPlacingPoint;

        public bool IsPlacingPoint
        {
            get => _isPlacingPoint;
            set
            {
                _isPlacingPoint = value;
                IsPlacingPointChanged?.Invoke(this, value);
            }
        }


        private void UpdateIsSelectedPointAtExtremity()
        {
            IsSelectedPointAtExtremityChanged?.Invoke(this, IsSelectedDrawingPinAtExtremityOfWkt);
        }
        private bool _isCreatingNewShape;

        /// <summary>
        /// Assigning raises IsPlacingPointChanged with this flag's value as well as
        /// IsCreatingNewShapeChanged.
        /// </summary>
        public bool IsCreatingNewShape
        {
            get => _isCreatingNewShape;
            set
            {
                _isCreatingNewShape = value;
                IsPlacingPointChanged?.Invoke(this, value);
                UpdateIsCreatingNewShapeChanged();
            }
        }

        private void UpdateIsCreatingNewShapeChanged()
        {
            IsCreatingNewShapeChanged?.Invoke(this, IsCreatingNewShape);
        }
        public bool IsCreatingNewPositions { get; set; }
        public bool IsUpdatingPosition { get; set; }

        /// <summary>
        /// Builds the initial DrawingShape for the current mode. InteractionModeUpdated must run
        /// again after a mode change, or DrawingShape stays out of step with the mode.
        /// </summary>
        public UnitMapWktEditorExtension(ISelectionMapExtension crossMap)
        {
            _crossMap = crossMap;
            InteractionModeUpdated(InteractionMode);
        }

        /// <summary>
        /// Blocks the calling thread for about 300 ms. It then asks the map to select the shape
        /// again if it is still being edited, except in position-selection mode.
        /// </summary>
        public void ExtensionFullyInitialized()
        {
            Task.Run(() => { Thread.Sleep(300); }).Wait();

            if (SelectedMapShape != null && SelectedMapShape.IsEditing &&
                InteractionMode != MapInteractionMode.SelectingPosition)
            {
                _crossMap.SelectMapShape(SelectedMapShape);
            }
        }

        public void OnMapMoved(object sender, MapExtent e)
        {
            UpdatePlacingPreview();
        }

        /// <summary>
        /// Returns false when the click is ignored (point placing, no selection) or lands on a
        /// segment. Returns true after clearing the selection.
        /// </summary>
        public bool OnMapClick(Position position, double zoomLevel)
        {
            if (IsPlacingPoint || SelectedMapShape == null)
            {
                return false;
            }

            if (InteractionMode == MapInteractionMode.DrawingPolyline ||
                InteractionMode == MapInteractionMode.DrawingPolygon)
            {
                // UnitPoint takes longitude first, while Xamarin's Position takes latitude first.
                var point = new UnitPoint(position.Longitude, position.Latitude);
                UnitSegment segment = CheckSegmentIsSelecting(point, zoomLevel);

                if (segment != null)
                {
                    // Pins are matched to segment ends by exact coordinate equality. A pin with no
                    // exact match comes back null, and InvokeSegmentSelecting then ignores the
                    // segment.
                    DrawingPin p1 = SelectedShapePositions.Find((DrawingPin x) => x.Position ==
                                                                                  new Position(segment.Point1.Latitude,
                                                                                      segment.Point1.Longitude));
                    DrawingPin p2 = SelectedShapePositions.Find((DrawingPin x) => x.Position ==
                                                                                  new Position(segment.Point2.Latitude,
                                                                                      segment.Point2.Longitude));

                    InvokeSegmentSelecting(new Tuple<DrawingPin, DrawingPin>(p1, p2));
                    return false;
                }
            }

            ClearShapeSelection();
            return true;
        }

        /// <summary>
        /// Every drawing mode, MultiPoly included, drafts into a fresh empty UnitPolyline; other
        /// modes leave DrawingShape null.
        /// </summary>
        public void InteractionModeUpdated(MapInteractionMode interactionMode)
        {
            DrawingShape = interactionMode switch
            {
                MapInteractionMode.DrawingPolyline => new UnitPolyline(),
                MapInteractionMode.DrawingPolygon => new UnitPolyline(),
                MapInteractionMode.MultiPoly => new UnitPolyline(),
                _ => null
            };
        }

        /// <summary>
        /// Returns the selected shape's segment nearest to the click when it lies within a 22-pixel
        /// touch radius, else null. Any selected vertex is deselected first.
        /// </summary>
        public UnitSegment CheckSegmentIsSelecting(UnitPoint currentPosition, double zoomLevel)
        {
            if (SelectedShapePositionIndex >= 0)
            {
                InvokePositionDeselecting();
            }

            int selectionRadiusPx = 22;
            // The pixel radius becomes meters at the visible center's latitude and the given zoom.
            // Example: at 2.5 m per pixel the radius is 55 m, so a nearest segment 40 m away is
            // returned and one 60 m away gives null.
            double metersPerPixel = MapRenderingBoundingBox.GetMetersPerPixel(AccurateVisibleCoordinate.Latitude, zoomLevel);
            double selectionRadiusInMeters = selectionRadiusPx * metersPerPixel;
            List<UnitSegment> segments = MapShapeHelper.ConvertShapeToSegments(SelectedMapShape);
            UnitSegment segment = null;

            if (segments.Count > 0)
            {
                (double, UnitSegment) result = WktHelper.GetClosestSegment(new UnitPoint(currentPosition.Longitude, currentPosition.Latitude), segments);

                if (result.Item1 <= selectionRadiusInMeters)
                {
                    segment = result.Item2;
                }
            }

            return segment;
        }

        /// <summary>
        /// Publishes a temporary polyline from the cursor to the pins it would connect to. When no
        /// placing flag is set, an empty polyline is published.
        /// </summary>
        public void UpdatePlacingPreview()
        {
            var points = new List<UnitPoint>();
            var cursorPoint = new UnitPoint(AccurateVisibleCoordinate.Longitude,
                AccurateVisibleCoordinate.Latitude);

            // Drafting extra positions: the preview links the cursor to the last placed pin. It
            // publishes nothing until a pin exists.
            if (IsCreatingNewPositions)
            {
                var pin = DrawingPositions.LastOrDefault();
                if (pin == null)
                {
                    return;
                }

                points.Add(cursorPoint);
                points.Add(new UnitPoint(pin.Position.Longitude, pin.Position.Latitude));
            }
            else if (IsUpdatingPosition)
            {
                var pin = SelectedShapePositions.ElementAtOrDefault(SelectedShapePositionIndex);
                if (pin == null)
                {
                    return;
                }

                int beforeShapePinPosition = SelectedShapePositionIndex;
                // Vertex 0 has no previous vertex. A polyline uses vertex 1 instead, and a polygon
                // wraps to its last vertex. Example: polygon with 4 vertices, index 0 gives
                // neighbours 3 and 1.
                if (SelectedShapePositionIndex != 0)
                {
                    beforeShapePinPosition--;
                }
                else
                {
                    if (InteractionMode == MapInteractionMode.DrawingPolyline)
                    {
                        beforeShapePinPosition++;
                    }
                    else if (InteractionMode == MapInteractionMode.DrawingPolygon)
                    {
                        beforeShapePinPosition = SelectedShapePositions.Count - 1;
                    }
                }

                DrawingPin beforeShapePin = SelectedShapePositions[beforeShapePinPosition];

                points.Add(new UnitPoint(beforeShapePin.Position.Longitude, beforeShapePin.Position.Latitude));
                points.Add(cursorPoint);

                // Polyline end vertices get only one neighbour. For a polygon's last vertex the
                // next neighbour wraps to 0; with 4 vertices, index 3 gives neighbours 2 and 0.
                if (!IsSelectedDrawingPinAtExtremityOfWkt)
                {
                    int afterShapePinPosition = SelectedShapePositionIndex + 1;
                    if (SelectedShapePositionIndex == SelectedShapePositions.Count - 1 &&
                        InteractionMode == MapInteractionMode.DrawingPolygon)
                    {
                        afterShapePinPosition = 0;
                    }

                    DrawingPin afterShapePin = SelectedShapePositions[afterShapePinPosition];
                    points.Add(new UnitPoint(afterShapePin.Position.Longitude, afterShapePin.Position.Latitude));
                }
            }
            else if (IsCreatingNewShape)
            {
                if (DrawingPositions.Count <= 0)
                {
                    return;
                }
                var pin = DrawingPositions.LastOrDefault();
                if (pin == null)
                {
                    return;
                }

                points.Add(cursorPoint);
                points.Add(new UnitPoint(pin.Position.Longitude, pin.Position.Latitude));
            }

            var tempShape = new UnitPolyline(points);
            PreviewShapeUpdated?.Invoke(this, tempShape);
        }

        /// <summary>
        /// Needs a selected vertex, except in position-selection mode where the whole shape is
        /// moved; free-drawing mode does nothing. The map is centered on the vertex so the cursor
        /// starts on it.
        /// </summary>
        public void StartEditSelectedPoint()
        {
            if (SelectedShapePositions.ElementAtOrDefault(SelectedShapePositionIndex) == null &&
                InteractionMode != MapInteractionMode.SelectingPosition)
            {
                return;
            }

            if (InteractionMode == MapInteractionMode.Drawing)
            {
                return;
            }

            IsPlacingPoint = true;
            IsUpdatingPosition = true;
            IsPlacingPrevisualtionActivated = true;

            if (InteractionMode != MapInteractionMode.SelectingPosition)
            {
                _crossMap.MoveTo(SelectedShapePositions[SelectedShapePositionIndex].ToUnitPoint());
            }
        }

        /// <summary>
        /// Resetting the flags also ends the preview. A confirmed edit moves the vertex (or point
        /// shape) to the visible center. Both outcomes end with the selection cleared.
        /// </summary>
        public void EndEditSelectedPoint(bool isModificationValidate)
        {
            IsPlacingPoint = false;
            IsUpdatingPosition = false;
            IsPlacingPrevisualtionActivated = false;

            if (!isModificationValidate)
            {
                ClearShapeSelection();
                return;
            }

            UnitPoint newPosition = new UnitPoint(AccurateVisibleCoordinate.Longitude, AccurateVisibleCoordinate.Latitude);
            UpdateSelectedPoint(newPosition);

            ClearShapeSelection();
        }

        /// <summary>
        /// A shape with no polylines and no polygons is a single point, so deleting its point
        /// deletes the shape.
        /// </summary>
        public void DeleteSelectedPoint()
        {
            if (SelectedMapShape.Polygons.Count == 0 && SelectedMapShape.Polylines.Count == 0)
            {
                DeleteSelectedShape();
                return;
            }

            if (SelectedShapePositions.ElementAtOrDefault(SelectedShapePositionIndex) == null)
            {
                return;
            }

            var pin = new UnitPoint(SelectedShapePositions[SelectedShapePositionIndex].Position.Longitude,
                SelectedShapePositions[SelectedShapePositionIndex].Position.Latitude);
            foreach (UnitPolyline polyline in SelectedMapShape.Polylines)
            {
                // The coordinate match only picks which paths hold the vertex. The removal uses
                // the selected index, so that index must match the vertex's geopath position.
                if (polyline.Geopath.Any(p => p.Equals(pin)))
                {
                    // Removing a vertex would leave a polyline under 2 or a polygon under 3
                    // points, so the whole shape is deleted instead.
                    if (polyline.Geopath.Count() <= 2)
                    {
                        DeleteSelectedShape();
                        return;
                    }

                    polyline.Geopath.RemoveAt(SelectedShapePositionIndex);
                }
            }

            foreach (UnitPolygon poly in SelectedMapShape.Polygons)
            {
                if (poly.Geopath.Any(p => p.Equals(pin)))
                {
                    if (poly.Geopath.Count() <= 3)
                    {
                        DeleteSelectedShape();
                        return;
                    }

                    poly.Geopath.RemoveAt(SelectedShapePositionIndex);
                }
            }

            // SelectedShapePositions is not changed here, so the removed pin is still at the
            // selected index when the event is raised.
            PinDeleted?.Invoke(this, SelectedShapePositions[SelectedShapePositionIndex]);

            InvokePositionDeselecting();
            _crossMap.InvokeMapSelecting(SelectedMapShape);
            _crossMap.InvokeMapShapesUpdated(_crossMap.MapShapes.ToList());
        }

        /// <summary>
        /// The shape is captured first because SelectedMapShape is read live from _crossMap, which
        /// is then told to deselect. All() is also true when no shapes remain, so the event fires
        /// then too.
        /// </summary>
        private void DeleteSelectedShape()
        {
            IMapShape mapShape = SelectedMapShape;
            _crossMap.DeselectMapShape();
            _crossMap.UpdateMapShapes(null, new List<IMapShape> { mapShape });
            if (MapShapes.All(s => !s.IsEditing))
            {
                EditionShapesCleared?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns false only when a multi-point shape has no selected vertex. A point shape is
        /// moved by its latitude and longitude. Otherwise the selected index's entry is replaced in
        /// every path containing the old coordinate.
        /// </summary>
        public bool UpdateSelectedPoint(UnitPoint newPosition)
        {
            // Update Position
            if (SelectedMapShape.Polygons.Count == 0 && SelectedMapShape.Polylines.Count == 0)
            {
                SelectedMapShape.Latitude = newPosition.Latitude;
                SelectedMapShape.Longitude = newPosition.Longitude;
                RefreshSelectedShape();
                _crossMap.InvokeMapShapesUpdated(_crossMap.MapShapes.ToList());
                return true;
            }

            if (SelectedShapePositions.ElementAtOrDefault(SelectedShapePositionIndex) == null)
            {
                return false;
            }

            var selectedPin = new UnitPoint(SelectedShapePositions[SelectedShapePositionIndex].Position.Longitude,
                SelectedShapePositions[SelectedShapePositionIndex].Position.Latitude);
            foreach (UnitPolyline polyline in SelectedMapShape.Polylines)
            {
                if (polyline.Geopath.Any(p => p.Equals(selectedPin)))
                {
                    polyline.Geopath[SelectedShapePositionIndex] = newPosition;
                }
            }

            foreach (UnitPolygon poly in SelectedMapShape.Polygons)
            {
                if (poly.Geopath.Any(p => p.Equals(selectedPin)))
                {
                    poly.Geopath[SelectedShapePositionIndex] = newPosition;
                }
            }

            RefreshSelectedShape();
            _crossMap.InvokeMapShapesUpdated(_crossMap.MapShapes.ToList());

            return true;
        }

        /// <summary>
        /// A new shape starts with an empty draft. Extending works only on a polyline with a
        /// selected vertex. That vertex is seeded as the draft's first pin so previews start there,
        /// and the map is centered on it.
        /// </summary>
        public void StartPlaceNewPositions(bool isNewShape)
        {
            if (isNewShape)
            {
                IsCreatingNewShape = true;
                IsPlacingPoint = true;
                IsPlacingPrevisualtionActivated = false;
            }
            else
            {
                if (InteractionMode != MapInteractionMode.DrawingPolyline ||
                    SelectedShapePositions.ElementAtOrDefault(SelectedShapePositionIndex) == null)
                {
                    return;
                }

                IsPlacingPoint = true;
                IsCreatingNewPositions = true;
                IsPlacingPrevisualtionActivated = false;
                UpdateDrawingShapeWith(SelectedShapePositions[SelectedShapePositionIndex], ChangeAction.Add);
                _crossMap.MoveTo(SelectedShapePositions[SelectedShapePositionIndex].ToUnitPoint());
            }
        }

        /// <summary>
        /// Adds the visible center as the next draft pin and drops the preview line.
        /// </summary>
        public void PlaceNewPosition()
        {
            var position = new Position(AccurateVisibleCoordinate.Latitude, AccurateVisibleCoordinate.Longitude);
            UpdateDrawingShapeWith(new DrawingPin(position), ChangeAction.Add);
            PreviewShapeCleared?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Removes the last draft pin through Undo and drops the preview once the draft is empty.
        /// </summary>
        public void UndoPlaceNewPosition()
        {
            Undo();
            if (DrawingPositions.Count <= 0)
            {
                PreviewShapeCleared?.Invoke(this, EventArgs.Empty);
            }
        }

        public void EndPlaceNewPositions(bool isModificationValidate)
        {
            IsPlacingPoint = false;
            IsCreatingNewPositions = false;
            IsPlacingPrevisualtionActivated = false;

            // The copy is taken before ClearDrawingShape empties DrawingPositions. An empty draft
            // returns early, except in position-selection mode, which uses the cursor instead of
            // the draft.
            var copy = DrawingPositions.ToList();
            if (DrawingPositions.Count <= 0 && InteractionMode != MapInteractionMode.SelectingPosition)
            {
                return;
            }

            ClearDrawingShape();

            if (!isModificationValidate)
            {
                InvokePositionDeselecting();
                return;
            }

            List<UnitPoint> newPositions = copy.Select(p => new UnitPoint(p.Position.Longitude, p.Position.Latitude))
                .ToList();

            if (InteractionMode == MapInteractionMode.SelectingPosition)
            {
                var cursorPosition = new UnitPoint(AccurateVisibleCoordinate.Longitude,
                    AccurateVisibleCoordinate.Latitude);
                newPositions = new List<UnitPoint> { cursorPosition };
            }

            var result = false;
            if (IsCreatingNewShape)
            {
                result = CreateNewShape(newPositions);
                IsCreatingNewShape = false;
                IsPlacingPoint = false;
            }
            else
            {
                // When extending, the first entry is the seeded existing vertex, so only the later
                // entries are new.
                newPositions.RemoveAt(0);
                result = ExtendSelectedPolyline(newPositions);
            }

            _crossMap.InvokeMapShapesUpdated(_crossMap.MapShapes.ToList());

            // Thrown after the shapes-updated event has already been raised.
            if (!result)
            {
                throw new Exception("Error while saving modifications");
            }
        }

        /// <summary>
        /// Because InteractionMode reports MultiPoly as DrawingPolygon, a multi-polygon part is
        /// created as a UnitPolygon. Other modes keep only the first position as a point, and
        /// First() throws on an empty list. The object is added through UpdateMapShapes with the
        /// new list first; DeleteSelectedShape passes the shapes to remove second.
        /// </summary>
        private bool CreateNewShape(List<UnitPoint> positions)
        {
            if (InteractionMode == MapInteractionMode.Drawing)
            {
                return false;
            }

            IShape preview = InteractionMode switch
            {
                MapInteractionMode.DrawingPolyline => new UnitPolyline(positions),
                MapInteractionMode.DrawingPolygon => new UnitPolygon(positions),
                _ => positions.First()
            };

            var mapWktObject = new MapWktObject(preview, isEditing: true);
            var objects = new List<IMapShape> { mapWktObject };

            if (InteractionMode != MapInteractionMode.SelectingPosition)
            {
                _crossMap.InvokeObjectSelected(mapWktObject);
            }

            _crossMap.UpdateMapShapes(objects, null);

            return true;
        }

        /// <summary>
        /// Writing the shape back at its Id's index makes the ObservableCollection raise a replace
        /// notification. The shape is then reselected and any vertex selection dropped.
        /// </summary>
        private void RefreshSelectedShape()
        {
            int index = MapShapes.ToList().FindIndex(p => p.Id == SelectedMapShape.Id);
            if (index >= 0)
            {
                MapShapes[index] = SelectedMapShape;
            }

            _crossMap.InvokeMapSelecting(SelectedMapShape);
            InvokePositionDeselecting();
        }

        /// <summary>
        /// Extends only the first polyline holding the selected vertex. From vertex 0 each point is
        /// inserted at the front, otherwise appended. Example: new points B then C drawn away from
        /// vertex A at index 0 give C, B, A, …
        /// </summary>
        private bool ExtendSelectedPolyline(List<UnitPoint> newPositions)
        {
            if (SelectedShapePositions.Count <= 0)
            {
                return false;
            }

            var selectedPin = new UnitPoint(SelectedShapePositions[SelectedShapePositionIndex].Position.Longitude,
                SelectedShapePositions[SelectedShapePositionIndex].Position.Latitude);
            foreach (UnitPolyline polyline in SelectedMapShape.Polylines)
            {
                if (polyline.Geopath.Any(p => p.Equals(selectedPin)))
                {
                    newPositions.ForEach(p =>
                    {
                        if (SelectedShapePositionIndex == 0)
                        {
                            polyline.Geopath.Insert(0, p);
                        }
                        else
                        {
                            polyline.Geopath.Add(p);
                        }
                    });

                    RefreshSelectedShape();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Inserts the segment's midpoint right after its first index. Example: segment (2, 3)
        /// inserts at 3, pushing the old vertex 3 to 4; segment (3, 0) on a 4-vertex path appends
        /// at index 4.
        /// </summary>
        public void SplitSelectedSegment()
        {
            if (!IsSelectedSegmentValid)
            {
                return;
            }

            var point1 = new UnitPoint(SelectedShapePositions[SelectedShapeSegmentIndexes.Item1].Position.Longitude,
                SelectedShapePositions[SelectedShapeSegmentIndexes.Item1].Position.Latitude);

            var point2 = new UnitPoint(SelectedShapePositions[SelectedShapeSegmentIndexes.Item2].Position.Longitude,
                SelectedShapePositions[SelectedShapeSegmentIndexes.Item2].Position.Latitude);
            var segment = new UnitSegment(point1, point2);
            var newPosition = WktHelper.CenterOfSegment(segment);

            foreach (UnitPolyline polyline in SelectedMapShape.Polylines)
            {
                if (polyline.Geopath.Any(p => p.Equals(segment.Point1)))
                {
                    polyline.Geopath.Insert(SelectedShapeSegmentIndexes.Item1 + 1, newPosition);
                }
            }

            foreach (UnitPolygon poly in SelectedMapShape.Polygons)
            {
                if (poly.Geopath.Any(p => p.Equals(segment.Point1)))
                {
                    poly.Geopath.Insert(SelectedShapeSegmentIndexes.Item1 + 1, newPosition);
                }
            }

            InvokeSegmentDeselecting();
            _crossMap.InvokeMapSelecting(SelectedMapShape);
            _crossMap.InvokeMapShapesUpdated(_crossMap.MapShapes.ToList());
        }

        /// <summary>
        /// Pins not in SelectedShapePositions are ignored. Selecting a vertex drops any segment
        /// selection, so only one of the two is selected at a time.
        /// </summary>
        public void InvokePositionSelecting(DrawingPin pin)
        {
            int index = SelectedShapePositions.IndexOf(pin);
            if (index < 0)
            {
                return;
            }

            SelectedShapePositionIndex = index;
            UpdateIsSelectedPointAtExtremity();
            ShapePositionSelecting?.Invoke(this, pin);
            InvokeSegmentDeselecting();
        }

        public void InvokePositionSelected()
        {
            ShapePositionSelected?.Invoke(this, SelectedShapePositionIndex);
        }

        /// <summary>
        /// Only acts when the index points at an existing pin, so repeated calls raise
        /// ShapePositionDeselecting once.
        /// </summary>
        public void InvokePositionDeselecting()
        {
            if (SelectedShapePositions.ElementAtOrDefault(SelectedShapePositionIndex) == null)
            {
                return;
            }

            SelectedShapePositionIndex = -1;
            ShapePositionDeselecting?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns unless both pins are in SelectedShapePositions; a null pin gives index -1. Any
        /// previous segment is deselected before the new indexes are stored.
        /// </summary>
        public void InvokeSegmentSelecting(Tuple<DrawingPin, DrawingPin> segment)
        {
            int index1 = SelectedShapePositions.IndexOf(segment.Item1);
            int index2 = SelectedShapePositions.IndexOf(segment.Item2);

            if (index1 < 0 || (index2 < 0 && index1 != index2))
            {
                return;
            }

            InvokeSegmentDeselecting();
            SelectedShapeSegmentIndexes = new Tuple<int, int>(index1, index2);
            ShapeSegmentSelecting?.Invoke(this, new UnitSegment(segment.Item1.ToUnitPoint(), segment.Item2.ToUnitPoint()));
        }

        public void InvokeSegmentSelected(UnitSegment segment)
        {
            ShapeSegmentSelected?.Invoke(this, EventArgs.Empty);
        }

        public void InvokeSegmentDeselecting()
        {
            if (SelectedShapeSegmentIndexes == null)
            {
                return;
            }

            SelectedShapeSegmentIndexes = null;
            ShapeSegmentDeselecting?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Add appends to both DrawingPositions and DrawingShape.Geopath, with no duplicate check.
        /// Update rewrites only the geopath entry. Delete removes the same index from both. Update
        /// or Delete of an unknown pin is ignored. DrawingShape must be non-null, which holds only
        /// in drawing modes.
        /// </summary>
        public void UpdateDrawingShapeWith(DrawingPin pin, ChangeAction ca)
        {
            int index = DrawingPositions.IndexOf(pin);
            if (index < 0 && ca != ChangeAction.Add)
            {
                return;
            }

            Position position = pin.Position;

            switch (ca)
            {
                case ChangeAction.Add:
                    DrawingPositions.Add(pin);
                    DrawingShape.Geopath.Add(position.ToMapCoordinates());
                    DrawingPinAdded?.Invoke(this, pin);
                    break;
                case ChangeAction.Update:
                    DrawingShape.Geopath[index] = position.ToMapCoordinates();
                    DrawingPinUpdated?.Invoke(this, pin);
                    break;
                case ChangeAction.Delete:
                    DrawingShape.Geopath.RemoveAt(index);
                    DrawingPositions.RemoveAt(index);
                    DrawingPinDeleted?.Invoke(this, pin);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(ca), ca, null);
            }

            // Listeners receive the whole updated element and the full list of draft positions
            // after every change.
            DrawingElementUpdated?.Invoke(this, DrawingShape);
            DrawingPositionsUpdating?.Invoke(this,
                DrawingPositions.Select(p => p.ToUnitPoint()).ToList());
        }

        /// <summary>
        /// In position-selection mode the whole shape is the selection, so the shape is deselected
        /// as well.
        /// </summary>
        public void ClearPositionSelection()
        {
            InvokePositionDeselecting();

            if (MapInteractionMode.SelectingPosition == InteractionMode)
            {
                _crossMap.DeselectMapShape();
            }
        }

        /// <summary>
        /// Clears preview, vertex and segment selection; in position-selection mode the shape
        /// itself is deselected too.
        /// </summary>
        public void ClearShapeSelection()
        {
            InvokePreviewShapeCleared();
            InvokePositionDeselecting();
            InvokeSegmentDeselecting();

            if (MapInteractionMode.SelectingPosition == InteractionMode)
            {
                _crossMap.DeselectMapShape();
            }
        }

        public void InvokePreviewShapeCleared()
        {
            PreviewShapeCleared?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// DrawingShape is null outside drawing modes, hence the null-conditional. Listeners get an
        /// empty position list at the end.
        /// </summary>
        public void ClearDrawingShape()
        {
            DrawingPositions.Clear();
            DrawingPinCleared?.Invoke(this, new EventArgs());

            DrawingShape?.Geopath.Clear();
            DrawingShapeClearing?.Invoke(this, new EventArgs());
            DrawingPositionsUpdating?.Invoke(this, new List<UnitPoint>());
        }

        /// <summary>
        /// Removes every shape still flagged IsEditing from the map, along with selection, draft
        /// and edit flags.
        /// </summary>
        public void ClearEditionState()
        {
            ClearShapeSelection();
            ClearDrawingShape();
            _crossMap.UpdateMapShapes(null, _crossMap.MapShapes.Where(s => s.IsEditing).ToList());
            IsCreatingNewShape = false;
            IsPlacingPrevisualtionActivated = false;
            IsCreatingNewPositions = false;
            IsUpdatingPosition = false;
        }

        /// <summary>
        /// Only drawing polyline or polygon modes keep a draft to undo; it removes the last draft
        /// pin.
        /// </summary>
        public void Undo()
        {
            if (InteractionMode != MapInteractionMode.DrawingPolyline && InteractionMode != MapInteractionMode.DrawingPolygon)
            {
                return;
            }

            if (DrawingPositions.Count == 0)
            {
                return;
            }

            // When extending from a polyline end, the sole remaining pin is the seeded existing
            // vertex, so it is kept. Polygon mode never reports an extremity, so this guard only
            // holds for polylines.
            if (IsSelectedDrawingPinAtExtremityOfWkt && DrawingPositions.Count == 1)
            {
                return;
            }
            UpdateDrawingShapeWith(DrawingPositions[DrawingPositions.Count - 1], ChangeAction.Delete);
        }
    }
}
