using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Unit.Client.Common.Map.Control.MapExtensions;
using Unit.Common.Framework;
using Unit.Common.Model.Map;
using Unit.Common.Model.Map.Layers.Tile;
using Unit.Common.Model.Map.MapElements;
using Unit.Common.Model.Map.MapObjects;
using Unit.Common.Model.Map.Shapes;
using Unit.Common.Tools.Map;
using Unit.Common.Tools.Map.Coordinates;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Unit.Client.Common.Map.Control
{
    /// <summary>
    /// The map as the shared code sees it: its shapes and their labels, the selected shape, the
    /// tile layers, the extent and the WKT editor extension. The platform wrapper draws what the
    /// events tell and reports gestures, camera moves and taps back through the Invoke methods.
    /// </summary>
    public class UnitMapControl : Xamarin.Forms.Maps.Map, ISelectionMapExtension, IDisposable
    {
        public static readonly BindableProperty InteractionModeProperty = BindableProperty.Create(
            nameof(InteractionMode),
            typeof(MapInteractionMode),
            typeof(UnitMapControl),
            MapInteractionMode.Normal,
            propertyChanged: OnInteractionModeChanged);

        /// <summary>
        /// Which texts the labels show; the labels are built again when it changes.
        /// </summary>
        public static readonly BindableProperty MapLabelModeProperty = BindableProperty.Create(
            nameof(MapLabelMode),
            typeof(MapLabelMode),
            typeof(UnitMapControl),
            MapLabelMode.NameAndNr,
            propertyChanged: OnMapLabelModeChanged);

        public event EventHandler<bool> WktEditionActivated;
        public event EventHandler<ITileLayer> TileLayerSelected;
        public event EventHandler<ITileLayer> TileLayerUnselected;
        public event EventHandler<NotifyCollectionUpdatedEventArgs<IMapShape>> MapShapesCollectionChanged;
        public event EventHandler<NotifyCollectionUpdatedEventArgs<IMapLabel>> MapLabelsCollectionChanged;

        /// <summary>
        /// Asks the wrapper to draw the shape as selected (or deselected).
        /// </summary>
        public event EventHandler<IMapShape> MapSelectingShape;
        public event EventHandler<IMapShape> MapDeselectingShape;

        /// <summary>
        /// Tells the pages that the selection changed, once the wrapper has drawn it.
        /// </summary>
        public event EventHandler<IMapShape> MapShapeSelected;
        public event EventHandler<IMapShape> MapShapeDeselected;

        public event EventHandler<List<IMapShape>> MapShapesUpdated;
        public event EventHandler<bool> IsOnlineChanged;
        public event EventHandler MapUserGesture;
        public event EventHandler<MapExtent> MapMoved;
        public event EventHandler UnitMapClicked;

        public UnitMapControl()
        {
            MapShapes.CollectionChanged += OnMapShapesChanged;
            MapLabels.CollectionChanged += OnMapLabelsChanged;
            MapClicked += OnMapClicked;
        }

        /// <summary>
        /// Null until ToggleWktEdition(true).
        /// </summary>
        public UnitMapWktEditorExtension WktEditorExtension { get; private set; }

        public ObservableCollection<IMapShape> MapShapes { get; } = new ObservableCollection<IMapShape>();

        public ObservableCollection<IMapLabel> MapLabels { get; } = new ObservableCollection<IMapLabel>();

        public List<ITileLayer> TileLayers { get; } = new List<ITileLayer>();

        public IMapShape SelectedMapShape { get; private set; }

        /// <summary>
        /// Written by the wrapper when the camera settles.
        /// </summary>
        public double ZoomLevel { get; set; }

        /// <summary>
        /// Online until told otherwise.
        /// </summary>
        public bool IsOnline { get; private set; } = true;

        /// <summary>
        /// True from a move made by code until the camera settles or the user takes over.
        /// </summary>
        public bool IsMovingToRegion { get; private set; }

        public virtual bool IsGpsActivated => false;

        public MapInteractionMode InteractionMode
        {
            get => (MapInteractionMode)GetValue(InteractionModeProperty);
            set => SetValue(InteractionModeProperty, value);
        }

        public MapLabelMode MapLabelMode
        {
            get => (MapLabelMode)GetValue(MapLabelModeProperty);
            set => SetValue(MapLabelModeProperty, value);
        }

        /// <summary>
        /// The centre of the map, where the sight is; setting it moves the map there.
        /// </summary>
        public Position VisibleCenter
        {
            get => VisibleRegion?.Center ?? default;
            set => MoveTo(value.ToMapCoordinates());
        }

        public void ToggleWktEdition(bool activate)
        {
            if (activate && WktEditorExtension == null)
            {
                WktEditorExtension = new UnitMapWktEditorExtension(this);
            }

            if (WktEditorExtension == null)
            {
                return;
            }

            // What the edition drew leaves the map with it, while the wrapper still listens.
            if (!activate)
            {
                WktEditorExtension.ClearEditionState();
            }

            // Listeners unsubscribe from the extension when edition ends, so it is dropped only
            // afterwards.
            WktEditionActivated?.Invoke(this, activate);

            if (!activate)
            {
                WktEditorExtension = null;
            }
        }

        public virtual void Dispose()
        {
            ToggleWktEdition(false);
        }

        public void RemoveAllShapes()
        {
            MapShapes.Clear();
            InvokeMapShapesUpdated(MapShapes.ToList());
        }

        /// <summary>
        /// Removes shapes by Id, then adds the others once their icon is known; an added shape
        /// whose Id is already shown replaces it.
        /// </summary>
        public async void UpdateMapShapes(List<IMapShape> mapShapesToAdd = null, List<IMapShape> mapShapesToRemove = null)
        {
            foreach (IMapShape mapShape in mapShapesToRemove ?? new List<IMapShape>())
            {
                IMapShape shown = MapShapes.FirstOrDefault(s => s.Id == mapShape.Id);
                if (shown != null)
                {
                    MapShapes.Remove(shown);
                }
            }

            foreach (IMapShape mapShape in mapShapesToAdd ?? new List<IMapShape>())
            {
                await FillIconPath(mapShape);

                int index = MapShapes.ToList().FindIndex(s => s.Id == mapShape.Id);
                if (index >= 0)
                {
                    MapShapes[index] = mapShape;
                }
                else
                {
                    MapShapes.Add(mapShape);
                }
            }

            InvokeMapShapesUpdated(MapShapes.ToList());
        }

        public virtual Task FillIconPath(IMapShape mapShape)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// A null shape deselects; another shape is deselected before this one is selected.
        /// </summary>
        public void SelectMapShape(IMapShape mapShape)
        {
            if (mapShape == null)
            {
                DeselectMapShape();
                return;
            }

            if (SelectedMapShape != null && SelectedMapShape.Id != mapShape.Id)
            {
                DeselectMapShape();
            }

            InvokeMapSelecting(mapShape);
        }

        public void DeselectMapShape()
        {
            IMapShape mapShape = SelectedMapShape;
            if (mapShape == null)
            {
                return;
            }

            // Cleared first, so the wrapper redraws the shape as not selected; it then calls
            // InvokeObjectDeselected.
            SelectedMapShape = null;
            MapDeselectingShape?.Invoke(this, mapShape);
        }

        public void ChangeSelectedMapObject(Guid mapObjectId)
        {
            IMapShape mapShape = MapShapes.FirstOrDefault(s => s.Id == mapObjectId);
            if (mapShape != null)
            {
                SelectMapShape(mapShape);
            }
        }

        public void InvokeMapSelecting(IMapShape mapShape)
        {
            SelectedMapShape = mapShape;
            MapSelectingShape?.Invoke(this, mapShape);
        }

        public void InvokeObjectSelected(IMapShape mapShape)
        {
            SelectedMapShape = mapShape;
            MapShapeSelected?.Invoke(this, mapShape);
        }

        public void InvokeObjectDeselected(IMapShape mapShape)
        {
            if (SelectedMapShape?.Id == mapShape.Id)
            {
                SelectedMapShape = null;
            }

            MapShapeDeselected?.Invoke(this, mapShape);
        }

        public void InvokeMapShapesUpdated(List<IMapShape> mapShapes)
        {
            MapShapesUpdated?.Invoke(this, mapShapes);
        }

        public void InvokeIsOnlineChanged(bool isOnline)
        {
            IsOnline = isOnline;
            IsOnlineChanged?.Invoke(this, isOnline);
        }

        public void InvokeMoveStarted()
        {
            IsMovingToRegion = false;
            MapUserGesture?.Invoke(this, EventArgs.Empty);
        }

        public void InvokeMoveEnded()
        {
            MapMoved?.Invoke(this, GetEnvelope());
            IsMovingToRegion = false;
        }

        /// <summary>
        /// Centres the map on the position, keeping the current span unless asked to zoom to it.
        /// </summary>
        public void MoveTo(UnitPoint position, bool zoomToPosition = false)
        {
            var center = new Position(position.Latitude, position.Longitude);
            MapSpan mapSpan = zoomToPosition || VisibleRegion == null
                ? center.ToMapSpan()
                : new MapSpan(center, VisibleRegion.LatitudeDegrees, VisibleRegion.LongitudeDegrees);

            IsMovingToRegion = true;
            MoveToRegion(mapSpan);
        }

        public void SetEnvelope(MapExtent mapExtent)
        {
            if (mapExtent == null)
            {
                return;
            }

            IsMovingToRegion = true;
            MoveToRegion(new MapSpan(new Position(mapExtent.CenterY, mapExtent.CenterX), mapExtent.YDelta, mapExtent.Xdelta));
        }

        public MapExtent GetEnvelope()
        {
            MapSpan region = VisibleRegion;
            if (region == null)
            {
                return null;
            }

            return new MapExtent(region.Center.Longitude - region.LongitudeDegrees / 2,
                region.Center.Latitude - region.LatitudeDegrees / 2,
                region.Center.Longitude + region.LongitudeDegrees / 2,
                region.Center.Latitude + region.LatitudeDegrees / 2);
        }

        public void AddTileLayer(ITileLayer tileLayer)
        {
            TileLayers.Add(tileLayer);
            TileLayerSelected?.Invoke(this, tileLayer);
        }

        public void RemoveTileLayer(Guid tileLayerId)
        {
            ITileLayer tileLayer = TileLayers.FirstOrDefault(l => l.Id == tileLayerId);
            if (tileLayer == null)
            {
                return;
            }

            TileLayers.Remove(tileLayer);
            TileLayerUnselected?.Invoke(this, tileLayer);
        }

        private void OnMapClicked(object sender, MapClickedEventArgs e)
        {
            // A tap the editor keeps (a segment hit, or one while placing) is not relayed.
            if (WktEditorExtension?.OnMapClick(e.Position, ZoomLevel) == false)
            {
                return;
            }

            UnitMapClicked?.Invoke(this, EventArgs.Empty);
        }

        private static void OnInteractionModeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((UnitMapControl)bindable).WktEditorExtension?.InteractionModeUpdated((MapInteractionMode)newValue);
        }

        /// <summary>
        /// Relays the shape collection to the wrapper; each shape's label follows its shape.
        /// </summary>
        private void OnMapShapesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                MapShapesCollectionChanged?.Invoke(this, new NotifyCollectionUpdatedEventArgs<IMapShape>(true));
                MapLabels.Clear();
                return;
            }

            List<IMapShape> newItems = e.NewItems?.Cast<IMapShape>().ToList();
            List<IMapShape> oldItems = e.OldItems?.Cast<IMapShape>().ToList();
            MapShapesCollectionChanged?.Invoke(this, new NotifyCollectionUpdatedEventArgs<IMapShape>(newItems, oldItems));

            oldItems?.ForEach(RemoveLabel);
            newItems?.ForEach(AddLabel);
        }

        private void OnMapLabelsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                MapLabelsCollectionChanged?.Invoke(this, new NotifyCollectionUpdatedEventArgs<IMapLabel>(true));
                return;
            }

            MapLabelsCollectionChanged?.Invoke(this, new NotifyCollectionUpdatedEventArgs<IMapLabel>(
                e.NewItems?.Cast<IMapLabel>(), e.OldItems?.Cast<IMapLabel>()));
        }

        private static void OnMapLabelModeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (UnitMapControl)bindable;
            control.MapLabels.Clear();
            control.MapShapes.ToList().ForEach(control.AddLabel);
        }

        /// <summary>
        /// The label sits at the middle of the shape and reads "Number - Name", each part as the
        /// label mode asks; a shape with nothing to show gets no label.
        /// </summary>
        private void AddLabel(IMapShape mapShape)
        {
            var parts = new List<string>();
            if (MapLabelMode.HasFlag(MapLabelMode.Number) && !string.IsNullOrEmpty(mapShape.Number))
            {
                parts.Add(mapShape.Number);
            }

            if (MapLabelMode.HasFlag(MapLabelMode.Name) && !string.IsNullOrEmpty(mapShape.Name))
            {
                parts.Add(mapShape.Name);
            }

            UnitPoint center = MapCoordinatesHelper.GetCenter(MapShapeHelper.GetPoints(mapShape));
            if (parts.Count == 0 || center == null)
            {
                return;
            }

            MapLabels.Add(new MapShapeLabel(mapShape.Id, string.Join(" - ", parts), center.Latitude, center.Longitude));
        }

        private void RemoveLabel(IMapShape mapShape)
        {
            IMapLabel label = MapLabels.FirstOrDefault(l => l.Id == mapShape.Id);
            if (label != null)
            {
                MapLabels.Remove(label);
            }
        }
    }
}
