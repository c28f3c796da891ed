/*
 * Keeps an Android Google Maps view in step with a cross-platform map control. It listens to the
 * control's events for tile layers, shapes, labels, selection, online state and WKT editing, and
 * draws or removes the matching native overlays, markers, polygons and polylines. Each drawn item
 * is tracked in a dictionary keyed by layer, shape or label Id, or by native marker Id, so later
 * events and native clicks can find it again. Native clicks on markers, polylines and polygons
 * become selection calls on the control, and the clicked shape is then redrawn to show its new
 * state. While WKT editing is active, further handlers draw the geometry being drawn, the edited
 * shape's vertex pins, a selected segment and a placement preview. The constructor replays the
 * control's current state through the same handlers, and Dispose unhooks them before dropping both
 * references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Java.Interop;
using Android.Runtime;
using Unit.Client.Common.Map.Control;
using Unit.Client.Common.Map.Control.Pin;
using Unit.Client.Droid.Maps.Markers;
using Unit.Client.Droid.Maps.Tile;
using Unit.Common.Framework;
using Unit.Common.Model.Map.Layers.Tile;
using Unit.Common.Model.Map.MapElements;
using Unit.Common.Model.Map.MapObjects;
using Unit.Common.Model.Map.Shapes;

namespace Unit.Client.Droid.Maps
{
    /// <summary>
    /// Wrapper of native map. Wrapper binds or relays properties and actions.
    /// </summary>
    public class UnitMapWrapper_droid : Java.Lang.Object, INativeMapWrapper, GoogleMap.IOnMarkerClickListener
    {
        private UnitMapControl _crossMap;
        private GoogleMap _nativeMap;
        /// <summary>
        /// Tile overlays for WMS, WMTS and offline layers, keyed by layer Id. The layer is kept
        /// beside its overlay because z-ordering reads its Order and IsOnlineChanged checks for
        /// offline layers.
        /// </summary>
        private readonly Dictionary<Guid, Tuple<TileOverlay, ITileLayer>> _tileOverlaysDic = new Dictionary<Guid, Tuple<TileOverlay, ITileLayer>>();
        /// <summary>
        /// Pins of the geometry being drawn, keyed by native marker Id; a deleted pin is found by
        /// searching the values for it.
        /// </summary>
        private readonly Dictionary<string, DrawingPointMarker> _drawingMarkers = new Dictionary<string, DrawingPointMarker>();
        /// <summary>
        /// Native drawing of each shape, keyed by shape Id. RedrawShapeToMap treats a shape that is
        /// absent here as hidden.
        /// </summary>
        private readonly Dictionary<Guid, MapShape_droid> _mapShapesDict = new Dictionary<Guid, MapShape_droid>();
        private readonly Dictionary<Guid, MapLabel_droid> _mapLabelsDict = new Dictionary<Guid, MapLabel_droid>();
        /// <summary>
        /// Vertex pins of the selected shape while WKT editing is active, keyed by native marker Id
        /// so OnMarkerClick can look a clicked marker up directly.
        /// </summary>
        private readonly Dictionary<string, DrawingPointMarker> _selectedPositions = new Dictionary<string, DrawingPointMarker>();
        /// <summary>
        /// Set only in OnWktEditionActivated. It stops the editor handlers being attached or
        /// detached twice, and it gates vertex pins and the editing-only click rules.
        /// </summary>
        private bool _isWktEditorInitialized = false;

        /// <summary>
        /// Temporary dotted shapes for the geometry being drawn; each update removes the previous
        /// native object before drawing the new one.
        /// </summary>
        private UnitPolygon_droid _drawingPolygon = null;
        private UnitPolyline_droid _drawingPolyline = null;
        /// <summary>
        /// Id of the shape whose vertex pins were last placed; RemoveShapeFromMap clears the pins
        /// when that shape is removed.
        /// </summary>
        private Guid _selectedShapeId;
        /// <summary>
        /// Highlight line for the selected segment; the next field holds the dotted placement
        /// preview. Each is replaced on update and removed on clear.
        /// </summary>
        private UnitPolyline_droid _selectedSegment = null;
        private UnitPolyline_droid _placingPreview = null;

        private MapShape_droid SelectedMapObject
        {
            get
            {
                // Yields the native drawing of the control's selected shape, or null when nothing
                // is selected or that shape is not drawn.
                return _crossMap.SelectedMapShape != null && _mapShapesDict.ContainsKey(_crossMap.SelectedMapShape.Id) ? _mapShapesDict[_crossMap.SelectedMapShape.Id] : null;
            }
        }

        public UnitMapWrapper_droid(UnitMapControl crossMap, GoogleMap nativeMap)
        {
            _crossMap = crossMap;
            _nativeMap = nativeMap;

            // Control events drive all later updates; the control's current state is replayed at
            // the end of the constructor through these same handlers.
            _crossMap.WktEditionActivated += OnWktEditionActivated;
            _crossMap.TileLayerSelected += OnTileLayerSelected;
            _crossMap.TileLayerUnselected += OnTileLayerUnselected;
            _crossMap.MapShapesCollectionChanged += OnMapShapesCollectionChanged;
            _crossMap.MapLabelsCollectionChanged += OnMapLabelsCollectionChanged;

            _crossMap.MapSelectingShape += CrossMap_MapUpdatingShapeSelection;
            _crossMap.MapDeselectingShape += CrossMap_MapDeselectingShape;
            _crossMap.IsOnlineChanged += IsOnlineChanged;

            // Marker clicks are handled separately by OnMarkerClick, the IOnMarkerClickListener
            // callback.
            _nativeMap.PolygonClick += OnPolygonClicked;
            _nativeMap.PolylineClick += OnPolylineClicked;
            _nativeMap.UiSettings.MyLocationButtonEnabled = false;
            _nativeMap.UiSettings.ZoomControlsEnabled = false;
            _nativeMap.BuildingsEnabled = true;
            _nativeMap.CameraMoveStarted += NativeMapCameraMoveStarted;
            _nativeMap.CameraIdle += NativeMapCameraIdle;

            // The base map starts blank; a layer that is not a WMS, WMTS or offline tile sets a
            // native map type inside OnTileLayerSelected.
            _nativeMap.MapType = GoogleMap.MapTypeNone;

            foreach (var tileLayer in crossMap.TileLayers)
            {
                OnTileLayerSelected(this, tileLayer);
            }

            if (!crossMap.TileLayers.Any())
            {
                _nativeMap.MapType = GoogleMap.MapTypeNone;
            }

            // Online state, shapes and labels are replayed as if just added (no old items), and
            // editing is activated if the control already has an editor extension.
            IsOnlineChanged(this, _crossMap.IsOnline);
            OnMapShapesCollectionChanged(this, new NotifyCollectionUpdatedEventArgs<IMapShape>(_crossMap.MapShapes, null));
            OnMapLabelsCollectionChanged(this, new NotifyCollectionUpdatedEventArgs<IMapLabel>(_crossMap.MapLabels, null));
            if (_crossMap.WktEditorExtension != null)
            {
                OnWktEditionActivated(this, true);
            }
        }

        private void NativeMapCameraMoveStarted(object sender, GoogleMap.CameraMoveStartedEventArgs e)
        {
            // Only user gestures report a move start, while CameraIdle fires after any move, so
            // programmatic moves give an end without a start.
            if (e.Reason == GoogleMap.OnCameraMoveStartedListener.ReasonGesture)
            {
                _crossMap.InvokeMoveStarted();
            }
        }

        private void NativeMapCameraIdle(object sender, EventArgs e)
        {
            // The zoom is copied to the control before the end notification, so listeners read the
            // new level.
            _crossMap.ZoomLevel = GetZoomLevel();
            _crossMap.InvokeMoveEnded();
        }

        protected override void Dispose(bool disposing)
        {
            // Unsubscribing.
            OnWktEditionActivated(this, false);
            // The editor handlers must be detached while _crossMap is still set. That is why
            // OnWktEditionActivated(false) runs before these lines and both references are cleared
            // only at the end.
            _crossMap.WktEditionActivated -= OnWktEditionActivated;
            _crossMap.TileLayerSelected -= OnTileLayerSelected;
            _crossMap.TileLayerUnselected -= OnTileLayerUnselected;
            _crossMap.MapShapesCollectionChanged -= OnMapShapesCollectionChanged;
            _crossMap.MapLabelsCollectionChanged -= OnMapLabelsCollectionChanged;
            _crossMap.MapSelectingShape -= CrossMap_MapUpdatingShapeSelection;
            _crossMap.MapDeselectingShape -= CrossMap_MapDeselectingShape;
            _crossMap.IsOnlineChanged -= IsOnlineChanged;

            _nativeMap.PolygonClick -= OnPolygonClicked;
            _nativeMap.PolylineClick -= OnPolylineClicked;
            _nativeMap.CameraMoveStarted -= NativeMapCameraMoveStarted;
            _nativeMap.CameraIdle -= NativeMapCameraIdle;
            // Clears any marker click listener on the native map so it no longer calls into this
            // object.
            _nativeMap.SetOnMarkerClickListener(null);

            // Removing referenses.
            _nativeMap = null;
            // After this, IsNativeMapDisposed returns true, so AddShapeToMap and AddLabelToMap
            // stop drawing.
            _crossMap = null;

            // Calling the base implementation.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Event fires when the user chose to activate or deactivate WKT-editing on the map.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="isActivated">If set to <c>true</c> is activated.</param>
        public void OnWktEditionActivated(object sender, bool isActivated)
        {
            if (isActivated)
            {
                // A second activation returns without attaching again, so each editor event
                // reaches each handler once.
                if (_isWktEditorInitialized)
                {
                    return;
                }

                _isWktEditorInitialized = true;

                _crossMap.WktEditorExtension.ShapePositionSelecting += OnPinSelectionChanged;
                _crossMap.WktEditorExtension.ShapePositionDeselecting += OnPinDeselectionChanged;

                _crossMap.WktEditorExtension.ShapeSegmentSelecting += OnSegmentSelectionChanged;
                _crossMap.WktEditorExtension.ShapeSegmentDeselecting += OnSegmentDeselectionChanged;

                _crossMap.WktEditorExtension.DrawingPinAdded += OnDrawingPinAdded;
                _crossMap.WktEditorExtension.DrawingPinDeleted += OnDrawingPinDeleted;
                _crossMap.WktEditorExtension.DrawingPinCleared += OnDrawingPinCleared;
                _crossMap.WktEditorExtension.DrawingElementUpdated += OnDrawingShapeUpdated;
                _crossMap.WktEditorExtension.DrawingShapeClearing += OnDrawingShapeCleared;
                _crossMap.WktEditorExtension.PinDeleted += OnRemovePositionFromSelectedShape;
                _crossMap.WktEditorExtension.PreviewShapeUpdated += OnPreviewUpdated;
                _crossMap.WktEditorExtension.PreviewShapeCleared += OnClearPreview;

                // Called only after every handler is attached, so events the extension raises from
                // here on reach this wrapper.
                _crossMap.WktEditorExtension.ExtensionFullyInitialized();
            }
            else
            {
                // Deactivation without a prior activation does nothing. Otherwise the extension
                // must still be present, because every detach dereferences it.
                if (!_isWktEditorInitialized)
                {
                    return;
                }

                _isWktEditorInitialized = false;

                _crossMap.WktEditorExtension.ShapePositionSelecting -= OnPinSelectionChanged;
                _crossMap.WktEditorExtension.ShapePositionDeselecting -= OnPinDeselectionChanged;
                _crossMap.WktEditorExtension.ShapeSegmentSelecting -= OnSegmentSelectionChanged;
                _crossMap.WktEditorExtension.ShapeSegmentDeselecting -= OnSegmentDeselectionChanged;
                _crossMap.WktEditorExtension.DrawingPinAdded -= OnDrawingPinAdded;
                _crossMap.WktEditorExtension.DrawingPinDeleted -= OnDrawingPinDeleted;
                _crossMap.WktEditorExtension.DrawingPinCleared -= OnDrawingPinCleared;
                _crossMap.WktEditorExtension.DrawingElementUpdated -= OnDrawingShapeUpdated;
                _crossMap.WktEditorExtension.DrawingShapeClearing -= OnDrawingShapeCleared;
                _crossMap.WktEditorExtension.PinDeleted -= OnRemovePositionFromSelectedShape;
                _crossMap.WktEditorExtension.PreviewShapeUpdated -= OnPreviewUpdated;
                _crossMap.WktEditorExtension.PreviewShapeCleared -= OnClearPreview;
            }
        }

        private void OnTileLayerSelected(object sender, ITileLayer e)
        {
            ITileProvider tileProvider;

            // Only WMS, WMTS and offline layers become tile overlays. Every other type switches
            // the native base map type instead and is not recorded in _tileOverlaysDic.
            switch (e.TileType)
            {
                case TileLayerType.WmsTile:
                    tileProvider = new WmsTileProvider((ITileWmsLayer)e);
                    break;
                case TileLayerType.WmtsTile:
                    tileProvider = new WmtsTileProvider(e);
                    break;
                case TileLayerType.OfflineTile:
                    tileProvider = new OfflineTileProvider((ITileOfflineLayer)e);
                    break;
                default:
                    {
                        _nativeMap.MapType = e.TileType.ToAndroidMapType();
                        return;
                    }
            }

            var tileOverlayOptions = new TileOverlayOptions();
            tileOverlayOptions.InvokeTileProvider(tileProvider);

            var tileOverlay = _nativeMap.AddTileOverlay(tileOverlayOptions);
            // Dictionary.Add throws if a layer with the same Id is already tracked; by then the
            // overlay has already been added to the map.
            _tileOverlaysDic.Add(e.Id, new Tuple<TileOverlay, ITileLayer>(tileOverlay, e));

            // Every overlay is renumbered by layer Order from 100 upward. For example, Orders 5, 1
            // and 3 get ZIndex 102, 100 and 101, so a higher Order draws on top.
            var baseZIndex = 100;
            foreach (var overlayTuple in _tileOverlaysDic.Values.OrderBy((t) => t.Item2.Order).Select((t) => t.Item1))
            {
                overlayTuple.ZIndex = baseZIndex;
                baseZIndex = baseZIndex + 1;
            }
        }

        private void OnTileLayerUnselected(object sender, ITileLayer e)
        {
            // Native base types have no overlay. The base map is blanked only when no native-type
            // layer remains in the control's list.
            if(e.TileType.IsNative())
            {
                if (_crossMap.TileLayers.All((t) => !t.TileType.IsNative()))
                {
                    _nativeMap.MapType = GoogleMap.MapTypeNone;
                }

                return;
            }
            
            // An unknown Id is ignored. The remaining overlays keep their current ZIndex values.
            if (!_tileOverlaysDic.TryGetValue(e.Id, out var tileOverlay))
            {
                return;
            }

            tileOverlay.Item1.Remove();
            _tileOverlaysDic.Remove(e.Id);
        }

        private void OnMapShapesCollectionChanged(object sender, NotifyCollectionUpdatedEventArgs<IMapShape> e)
        {
            // A clear removes everything tracked. The values are copied with ToList because
            // RemoveShapeFromMap edits _mapShapesDict during the loop.
            if (e.IsCleared)
            {
                foreach (var item in _mapShapesDict.Values.ToList())
                {
                    RemoveShapeFromMap(item.MapShape);
                }

                return;
            }
            
            // Old items are removed before new ones are added. A replaced shape with the same Id
            // is therefore drawn again rather than skipped by AddShapeToMap's duplicate check.
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    RemoveShapeFromMap(item);
                }
            }

            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    AddShapeToMap(item);
                }
            }
        }

        /// <summary>
        /// Event of collection of labels collection changing.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Arguments of event.</param>
        private void OnMapLabelsCollectionChanged(object sender, NotifyCollectionUpdatedEventArgs<IMapLabel> e)
        {
            // Same pattern as for shapes: a snapshot on clear, then removals before additions.
            if (e.IsCleared)
            {
                foreach (var item in _mapLabelsDict.Values.ToList())
                {
                    RemoveLabelFromMap(item.MapLabel);
                }

                return;
            }
            
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    RemoveLabelFromMap(item);
                }
            }


            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    AddLabelToMap(item);
                }
            }
        }

        /// <summary>
        /// Rebuilds a shape and its label so their styling follows the current selection; a shape
        /// that was not drawn is only cleaned up and stays hidden.
        /// </summary>
        private void RedrawShapeToMap(IMapShape mapObject)
        {
            // Both flags are read before removal, since RemoveShapeFromMap changes what is drawn
            // for this Id.
            var isSelected = _crossMap.SelectedMapShape?.Id == mapObject.Id;
            var isEditingShape = mapObject.Id == _selectedShapeId;

            // A shape absent from _mapShapesDict counts as hidden and is not added back below.
            bool isHide = !_mapShapesDict.ContainsKey(mapObject.Id);

            RemoveShapeFromMap(mapObject);
            // A label shares its shape's Id, so the label with this Id is rebuilt as well and its
            // marker reflects the selection.
            if (_mapLabelsDict.TryGetValue(mapObject.Id, out var label))
            {
                RemoveLabelFromMap(_mapLabelsDict[mapObject.Id].MapLabel);
            }

            if (isHide)
            {
                return;
            }

            AddShapeToMap(mapObject);
            if (label != null)
            {
                AddLabelToMap(label.MapLabel);
            }

            // If this shape had vertex pins placed but is no longer selected, the control is told
            // it was deselected.
            if(isEditingShape && !isSelected)
                _crossMap.InvokeObjectDeselected(mapObject);
        }

        private void AddShapeToMap(IMapShape mapObject)
        {
            // Draws each shape once per Id. Duplicates, null shapes and calls after disposal are
            // ignored.
            if (IsNativeMapDisposed() || mapObject == null)
            {
                return;
            }

            if (_mapShapesDict.ContainsKey(mapObject.Id))
            {
                return;
            }

            _mapShapesDict.Add(mapObject.Id, new MapShape_droid(mapObject));
            var isSelected = _crossMap.SelectedMapShape?.Id == mapObject.Id;

            // A shape with no polygons and no polylines is shown as one summary marker, which
            // OnMarkerClick maps back to the shape.
            if (mapObject.Polygons.Count == 0 && mapObject.Polylines.Count == 0)
            {
                var marker = new SummaryMarker(mapObject, isSelected);
                marker.AddMarkerToMap(_nativeMap);
                _mapShapesDict[mapObject.Id].Marker = marker;

                return;
            }

            foreach (var polygon in mapObject.Polygons)
            {
                // Each part is drawn with the shape's style and ZIndex and flagged as selected or
                // not.
                var polygonMarker = new UnitPolygon_droid(polygon, isSelected, mapObject.WktStyle, mapObject.ZIndex);
                polygonMarker.AddPolygonToMap(_nativeMap);

                // Vertex pins appear only for the selected shape while editing is active. Pins
                // from every part add up in _selectedPositions.
                if (isSelected && _isWktEditorInitialized)
                {
                    PlaceSelectedShapePositions(mapObject.Id, polygon.Geopath);
                }

                _mapShapesDict[mapObject.Id].Polygons.Add(polygonMarker);
            }

            foreach (var polyline in mapObject.Polylines)
            {
                var polylineMarker = new UnitPolyline_droid(polyline, isSelected, mapObject.WktStyle, mapObject.ZIndex);
                polylineMarker.AddPolylineToMap(_nativeMap);

                if (isSelected && _isWktEditorInitialized)
                {
                    PlaceSelectedShapePositions(mapObject.Id, polyline.Geopath);
                }

                _mapShapesDict[mapObject.Id].Polylines.Add(polylineMarker);
            }
        }

        private void PlaceSelectedShapePositions(Guid shapeId, List<UnitPoint> geopath)
        {
            // Puts one pin per path point and adds each pin to the extension's position list in
            // path order.
            _selectedShapeId = shapeId;

            // The counter restarts at zero on every call, so in a shape with several parts the pin
            // at SelectedShapePositionIndex is matched in each part. For example, index 2
            // highlights the third point of a path.
            var i = 0;
            geopath.ForEach(point =>
            {
                var pin = new DrawingPin(new Position(point.Latitude, point.Longitude));
                var isSelected = i == _crossMap.WktEditorExtension.SelectedShapePositionIndex;

                var drawingPointMarker = new DrawingPointMarker(pin, isSelected);
                drawingPointMarker.AddMarker(_nativeMap);

                _selectedPositions.Add(drawingPointMarker.Id, drawingPointMarker);
                _crossMap.WktEditorExtension.SelectedShapePositions.Add(pin);

                i++;
            });
        }

        private void RemoveShapeFromMap(IMapShape mapObject)
        {
            var isSelected = _crossMap.SelectedMapShape?.Id == mapObject.Id;

            // Vertex pins are cleared whenever the edited shape is removed, even if it is no
            // longer tracked in _mapShapesDict.
            if (_selectedShapeId == mapObject.Id)
            {
                _selectedPositions.ForEach((p) => p.Value.NativeMarker.Remove());
                _selectedPositions.Clear();

                // The extension may be null when editing was never set up, hence the
                // null-conditional.
                _crossMap.WktEditorExtension?.SelectedShapePositions.Clear();
            }

            // An untracked shape has nothing more to remove.
            if (!_mapShapesDict.ContainsKey(mapObject.Id)) return;

            // A shape holds either a summary marker or polygon and polyline parts, so the marker
            // may be null.
            _mapShapesDict[mapObject.Id].Marker?.NativeMarker?.Remove();
            _mapShapesDict[mapObject.Id].Polylines.ForEach((p) => p.NativePolyline.Remove());
            _mapShapesDict[mapObject.Id].Polygons.ForEach((p) => p.NativePolygon.Remove());

            _mapShapesDict.Remove(mapObject.Id);
        }

        private void OnRemovePositionFromSelectedShape(object sender, DrawingPin e)
        {
            // The pin is found by comparing DrawingPin values with ==; an unmatched pin is
            // ignored.
            var marker = _selectedPositions.Values.FirstOrDefault((m) => m.CrossPin == e);
            if(marker == null) return;

            marker.NativeMarker.Remove();
            _selectedPositions.Remove(marker.Id);
        }

        private void AddLabelToMap(IMapLabel mapObject)
        {
            if (IsNativeMapDisposed() || mapObject == null)
            {
                return;
            }

            // With MapLabelMode.None no new labels are drawn; labels already on the map are not
            // removed here.
            if (_crossMap.MapLabelMode == MapLabelMode.None)
            {
                return;
            }

            if (_mapLabelsDict.ContainsKey(mapObject.Id))
            {
                return;
            }

            _mapLabelsDict.Add(mapObject.Id, new MapLabel_droid(mapObject));

            // The label Id is compared with the selected shape's Id because a label shares the Id
            // of its shape.
            var isSelected = _crossMap.SelectedMapShape?.Id == mapObject.Id;
            var marker = new LabelMarker_droid(mapObject, isSelected);
            marker.AddMarker(_nativeMap);
            _mapLabelsDict[mapObject.Id].Marker = marker;
        }

        private void RemoveLabelFromMap(IMapLabel mapObject)
        {
            // An untracked label is ignored, so a second removal of the same label does nothing.
            if (!_mapLabelsDict.ContainsKey(mapObject.Id)) return;

            _mapLabelsDict[mapObject.Id].Marker?.NativeMarker?.Remove();

            _mapLabelsDict.Remove(mapObject.Id);
        }

        private void OnDrawingShapeUpdated(object sender, IGeopathMapElement e)
        {
            // Drawing geometry is dotted, which sets it apart from stored shapes.
            var lineStyle = new WktStyle
                {StrokeClientConfiguration = new List<LinePatternItem> {new LinePatternItem {Type = "DOT"}}};

            if (e is UnitPolygon polygon)
            {
                // The previous drawing is removed before the validity check, so invalid geometry
                // leaves nothing drawn.
                _drawingPolygon?.NativePolygon.Remove();

                if (!e.IsValid())
                {
                    return;
                }

                _drawingPolygon = new UnitPolygon_droid(polygon, true, lineStyle);
                _drawingPolygon.AddPolygonToMap(_nativeMap);

                return;
            }

            if (e is UnitPolyline polyline)
            {
                _drawingPolyline?.NativePolyline.Remove();

                if (!e.IsValid())
                {
                    return;
                }

                _drawingPolyline = new UnitPolyline_droid(polyline, true, lineStyle);
                _drawingPolyline.AddPolylineToMap(_nativeMap);
            }
        }

        private void OnDrawingShapeCleared(object sender, EventArgs e)
        {
            // Removes both drawing shapes from the map. The fields keep their objects until the
            // next update replaces them.
            _drawingPolygon?.NativePolygon.Remove();
            _drawingPolyline?.NativePolyline.Remove();
        }

        private void OnDrawingPinAdded(object sender, DrawingPin pin)
        {
            // A new drawing pin starts unselected and is keyed by its native marker Id.
            var drawingPointMarker = new DrawingPointMarker(pin, false);
            drawingPointMarker.AddMarker(_nativeMap);

            _drawingMarkers.Add(drawingPointMarker.Id, drawingPointMarker);
        }

        private void OnDrawingPinDeleted(object sender, DrawingPin e)
        {
            // Lookup goes by the pin itself, since the dictionary key is the marker Id.
            var marker = _drawingMarkers.Values.FirstOrDefault((m) => m.CrossPin == e);
            if(marker == null) return;

            marker.NativeMarker.Remove();
            _drawingMarkers.Remove(marker.Id);
        }

        private void OnDrawingPinCleared(object sender, EventArgs e)
        {
            // Every drawing pin is taken off the map before the dictionary is emptied.
            foreach (var drawingMarker in _drawingMarkers)
            {
                drawingMarker.Value.NativeMarker.Remove();
            }

            _drawingMarkers.Clear();
        }

        private void OnPreviewUpdated(object sender, UnitPolyline polyline)
        {
            // Only one preview line exists at a time; the old one is removed before the dotted
            // replacement is drawn.
            _placingPreview?.NativePolyline.Remove();

            var lineStyle = new WktStyle
                {StrokeClientConfiguration = new List<LinePatternItem> {new LinePatternItem {Type = "DOT"}}};
            _placingPreview = new UnitPolyline_droid(polyline, true, lineStyle);
            _placingPreview.AddPolylineToMap(_nativeMap);
        }

        private void OnClearPreview(object sender, EventArgs e)
        {
            // A second clear does nothing, because the field is reset to null.
            if (_placingPreview == null) return;

            _placingPreview.NativePolyline.Remove();
            _placingPreview = null;
        }

        /// <summary>
        /// Event of map's IMapShape selecting in proccess of editing.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Arguments of the event.</param>
        private void CrossMap_MapUpdatingShapeSelection(object sender, IMapShape e)
        {
            // The redraw restyles the shape. If it owned the vertex pins and is not selected,
            // RedrawShapeToMap raises the deselection itself.
            RedrawShapeToMap(e);
        }

        /// <summary>
        /// Event of map's IMapShape deselection in the proccess of editing.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Arguments of the event.</param>
        private void CrossMap_MapDeselectingShape(object sender, IMapShape e)
        {
            // After the shape is redrawn, the control is notified of the deselection explicitly.
            RedrawShapeToMap(e);

            _crossMap.InvokeObjectDeselected(e);
        }

        /// <summary>
        /// Method to deselect current selected element.
        /// </summary>
        private void DeselectCurrentElement()
        {
            // With nothing selected there is nothing to undo. Otherwise the deselection is sent
            // first, then the shape is redrawn so its styling follows the selection state the
            // control now holds.
            if (_crossMap.SelectedMapShape == null)
            {
                return;
            }
            var mapshape = _crossMap.SelectedMapShape;

            _crossMap.InvokeObjectDeselected(mapshape);

            RedrawShapeToMap(mapshape);
        }

        private void OnPinSelectionChanged(object sender, DrawingPin e)
        {
            // FirstOrDefault on a dictionary yields a default pair whose Value is null when no pin
            // matches, hence the null-conditional. The extension is notified either way.
            var pinmarker = _selectedPositions.FirstOrDefault((p) => p.Value.CrossPin == e);
            pinmarker.Value?.SetSelected(true);
            _crossMap.WktEditorExtension.InvokePositionSelected();
        }

        private void OnPinDeselectionChanged(object sender, EventArgs e)
        {
            // Clears the highlight from every vertex pin rather than from one tracked pin.
            foreach (var point in _selectedPositions)
            {
                if (point.Value.IsSelected)
                {
                    point.Value.SetSelected(false);
                }
            }
        }

        private void OnSegmentDeselectionChanged(object sender, EventArgs e)
        {
            if (_selectedSegment == null)
            {
                return;
            }

            // The highlight line is removed and forgotten, so a later clear does nothing.
            _selectedSegment.NativePolyline.Remove();
            _selectedSegment = null;
        }

        private void OnSegmentSelectionChanged(object sender, UnitSegment segment)
        {
            // Only one segment highlight is kept; the previous line is removed first.
            _selectedSegment?.NativePolyline.Remove();

            var points = new List<UnitPoint>
            {
                segment.Point1,
                segment.Point2
            };

            var unitPolyline = new UnitPolyline(points);
            // Drawn dark red at ZIndex 100000, above any shape with a lower ZIndex.
            var wktStyle = new WktStyle { StrokeColor = "#8B0000" };

            _selectedSegment = new UnitPolyline_droid(unitPolyline, true, wktStyle, 100000);
            _selectedSegment.AddPolylineToMap(_nativeMap);

            // The extension is told only once the highlight is on the map.
            _crossMap.WktEditorExtension.InvokeSegmentSelected(segment);
        }

        public bool OnMarkerClick(Marker marker)
        {
            // Vertex pins of the edited shape are checked first. While a point is being placed,
            // the click is returned unhandled, and Google Maps then applies its default marker
            // behaviour.
            if (_isWktEditorInitialized && _selectedPositions.TryGetValue(marker.Id, out DrawingPointMarker drawingPointMarker))
            {
                if (_crossMap.WktEditorExtension.IsPlacingPoint)
                {
                    return false;
                }

                // Deselecting first leaves at most one highlighted vertex pin.
                _crossMap.WktEditorExtension.InvokePositionDeselecting();
                _crossMap.WktEditorExtension.InvokePositionSelecting(drawingPointMarker.CrossPin);

                return true;
            }

            // Otherwise the marker may be a shape's summary marker or a label marker; a label
            // leads to the shape with the same Id.
            MapShape_droid mapObject = _mapShapesDict.Values.FirstOrDefault((m) => m.Marker?.Id == marker.Id);
            var mapLabel = _mapLabelsDict.Values.FirstOrDefault((m) => m.Marker?.Id == marker.Id);

            if (mapObject == null)
            {
                if (mapLabel == null)
                {
                    return false;
                }

                _mapShapesDict.TryGetValue(mapLabel.MapLabel.Id, out mapObject);
            }

            if (mapObject == null)
            {
                return false;
            }

            // During editing, only shapes flagged as editing can be selected; other clicks return
            // false.
            if (_isWktEditorInitialized && !mapObject.MapShape.IsEditing)
            {
                return false;
            }

            // The old selection is undone and redrawn, then the new shape is selected and redrawn
            // in its selected style. Returning true consumes the click.
            DeselectCurrentElement();
            _crossMap.InvokeObjectSelected(mapObject.MapShape);
            RedrawShapeToMap(mapObject.MapShape);

            return true;
        }

        private void OnPolylineClicked(object sender, GoogleMap.PolylineClickEventArgs e)
        {
            // Line clicks are ignored while the editor is placing a point.
            if (_isWktEditorInitialized && _crossMap.WktEditorExtension.IsPlacingPoint)
            {
                return;
            }

            // The owning shape is found by comparing native polyline Ids across all parts of all
            // tracked shapes.
            MapShape_droid mapObject = _mapShapesDict.Values.FirstOrDefault((o) => o.Polylines.Any((p) => p.NativePolyline.Id == e.Polyline.Id));

            if (mapObject == null)
            {
                return;
            }

            if (_isWktEditorInitialized && !mapObject.MapShape.IsEditing)
            {
                return;
            }

            DeselectCurrentElement();
            _crossMap.InvokeObjectSelected(mapObject.MapShape);
            RedrawShapeToMap(mapObject.MapShape);
        }

        private void OnPolygonClicked(object sender, GoogleMap.PolygonClickEventArgs e)
        {
            if (_isWktEditorInitialized && _crossMap.WktEditorExtension.IsPlacingPoint)
            {
                return;
            }

            // Same selection flow as for polylines, matching the clicked native polygon instead.
            MapShape_droid mapObject = _mapShapesDict.Values.FirstOrDefault((o) => o.Polygons.Any((p) => p.NativePolygon.Id == e.Polygon.Id));

            if (mapObject == null)
            {
                return;
            }

            if (_isWktEditorInitialized && !mapObject.MapShape.IsEditing)
            {
                return;
            }

            DeselectCurrentElement();
            _crossMap.InvokeObjectSelected(mapObject.MapShape);
            RedrawShapeToMap(mapObject.MapShape);
        }

        private bool IsNativeMapDisposed()
        {
            // A zero Handle means the Java peer behind the managed wrapper has been released, so
            // no native call can be made through it.
            return _nativeMap == null || _nativeMap.Handle == IntPtr.Zero;
        }

        private void IsOnlineChanged(object sender, bool isOnline)
        {
            // Computed on the calling thread; the zoom cap is then set on the main thread. With an
            // offline layer and no connection the cap is 17, otherwise 20.
            var hasOfflineLayer = _tileOverlaysDic.Count > 0 && _tileOverlaysDic.Any((e) => e.Value.Item2 is ITileOfflineLayer);
            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
            {
                if (hasOfflineLayer && !isOnline)
                {
                    _nativeMap.SetMaxZoomPreference(17);
                }
                else
                {
                    _nativeMap.SetMaxZoomPreference(20);
                }
            });

        }

        /// <summary>
        /// Returns map zoom level.
        /// </summary>
        public double GetZoomLevel()
        {
            // Once Dispose has cleared _nativeMap, the control's stored zoom is returned instead
            // of the camera's.
            if (_nativeMap == null)
            {
                return _crossMap.ZoomLevel;
            }

            // Camera zoom, the same value CameraIdle copies to the control.
            return _nativeMap.CameraPosition.Zoom;
        }
    }
}
