/*
 * Connects a map control to the application's map view model and to optional WKT editor and WKT
 * measure view models, relaying events between them and the map's editing extension. Collection
 * changes from the map view model are applied to the map shapes on the main thread. Map-side
 * events are forwarded to whichever of the two WKT view models is active, and commands raised by
 * those view models drive WktEditorExtension. Subscriptions are attached when a WKT view model is
 * bound and detached when it is replaced, and messenger registrations are removed in Dispose.
 */
using LanraVel.Client.Common.Domain;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Domain.Manager.FormDefinition;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Client.Common.Tools.Messages;
using LanraVel.Client.Common.ViewModels.Map;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unit.Client.Common.Map;
using Unit.Client.Common.Map.Control;
using Unit.Common.Framework;
using Unit.Common.Model.Map;
using Unit.Common.Model.Map.MapElements;
using Unit.Common.Model.Map.Shapes;
using Unit.Common.Tools.Map;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace LanraVel.Client.Common.Views.Controls
{
    public class SelvedexMapControl : UnitMapControl
    {

        /// <summary>
        /// Two-way bindable property; its change callback wires or unwires the editor's events on
        /// this control.
        /// </summary>
        public static readonly BindableProperty WktEditorViewModelProperty = BindableProperty.Create(
            nameof(WktEditorViewModel),
            typeof(IWktEditorViewModel),
            typeof(SelvedexMapControl),
            default(IWktEditorViewModel),
            BindingMode.TwoWay,
            propertyChanged: OnWktEditorViewModelChanged);

        /// <summary>
        /// Same pattern as the editor property, but the change callback wires the smaller event set
        /// used for measuring.
        /// </summary>
        public static readonly BindableProperty WktMeasureViewModelProperty = BindableProperty.Create(
            nameof(WktMeasureViewModel),
            typeof(IWktMeasureViewModel),
            typeof(SelvedexMapControl),
            default(IWktMeasureViewModel),
            BindingMode.TwoWay,
            propertyChanged: OnWktMeasureViewModelChanged);

        public MapBaseViewModel ViewModel { get; set; }

        /// <summary>
        /// The map's GPS state is read from the bound view model, and is false while no view model
        /// is bound.
        /// </summary>
        public override bool IsGpsActivated => ViewModel?.IsGpsActivated == true;

        /// <summary>
        /// Handles a change in which view model is bound: the old instance is detached, and the new
        /// one is attached. The callback only runs when the value actually changes, so an old value
        /// of null always comes with a non-null new value.
        /// </summary>
        private static void OnWktEditorViewModelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (SelvedexMapControl)bindable;
            // Any previous instance is unsubscribed first; a change to null stops there.
            if (oldValue != null)
            {
                control.OnWktEditorVMRemoved((IWktEditorViewModel)oldValue);
                if (newValue == null)
                    return;
            }
                
            // Attaching reads the WktEditorViewModel property, which at this point already holds
            // the new value.
            control.OnWktEditorVMSetted();
        }

        public IWktEditorViewModel WktEditorViewModel
        {
            get => (IWktEditorViewModel)GetValue(WktEditorViewModelProperty);
            set => SetValue(WktEditorViewModelProperty, value);
        }

        /// <summary>
        /// Every forwarding handler checks this first. Editor events are relayed only when a view
        /// model is bound and the editing extension exists.
        /// </summary>
        public bool IsWktEdionActivated => (WktEditorViewModel != null && WktEditorExtension != null);

        private static void OnWktMeasureViewModelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (SelvedexMapControl)bindable;
            if (oldValue != null)
            {
                control.OnWktMeasureVMRemoved((IWktMeasureViewModel)oldValue);
                if (newValue == null)
                    return;
            }

            control.OnWktMeasureVMSetted();
        }

        public IWktMeasureViewModel WktMeasureViewModel
        {
            get => (IWktMeasureViewModel)GetValue(WktMeasureViewModelProperty);
            set => SetValue(WktMeasureViewModelProperty, value);
        }

        /// <summary>
        /// This check also depends on WktEditorExtension, because measuring uses the same editing
        /// extension as the editor.
        /// </summary>
        public bool IsWktMeasureActivated => (WktMeasureViewModel != null && WktEditorExtension != null);

        /// <summary>
        /// Messenger registrations use this instance as the subscriber key, which lets Dispose
        /// remove all of them with a single Unregister call.
        /// </summary>
        public SelvedexMapControl()
        {
            MessageHelper.MapMessageHelper.RegisterUndoLastDrawingChange(this, UndoLastDrawingChange);
            MessageHelper.MapMessageHelper.RegisterResetDrawingShape(this, ResetDrawingShapes);
            MessageHelper.MapMessageHelper.RegisterResetExistingShape(this, args => RemoveAllShapes());
            MessageHelper.ApplicationMessageHelper.RegisterIsOnlineChanged(this, OnIsOnlineChanged);
            MapShapesUpdated += OnMapElementsUpdated;
        }

        /// <summary>
        /// Detaches from the messenger, the base class's shape event and the bound view model's
        /// collection event, so this control stops receiving their callbacks.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            MessageHelper.Unregister(this);
            MapShapesUpdated -= OnMapElementsUpdated;
            if (ViewModel != null)
                ViewModel.SelvedexObjectsCollectionChanged -= OnSelvedexObjectsCollectionChanged;
        }

        /// <summary>
        /// Moves the collection subscription from the previous view model to the new one. If the
        /// new binding context is not a MapBaseViewModel, ViewModel becomes null and nothing is
        /// subscribed.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (ViewModel != null)
                ViewModel.SelvedexObjectsCollectionChanged -= OnSelvedexObjectsCollectionChanged;
            ViewModel = BindingContext as MapBaseViewModel;
            if (ViewModel != null)
                ViewModel.SelvedexObjectsCollectionChanged += OnSelvedexObjectsCollectionChanged;
        }

        /// <summary>
        /// ToggleWktEdition(true) runs before the extension's events are subscribed. The map-side
        /// events (shape selection, clicks, extension callbacks) feed the view model, while the
        /// view model's events become extension commands in the "Events observer" handlers.
        /// </summary>
        public void OnWktEditorVMSetted()
        {
            ToggleWktEdition(true);
            MapShapeSelected += OnSelectedMapShape;
            UnitMapClicked += OnUnitMapClicked;
            WktEditorExtension.DrawingPositionsUpdating += OnDrawingPositionsUpdated;
            WktEditorExtension.ShapePositionSelected += OnDrawingPinSelected;
            WktEditorExtension.ShapeSegmentSelected += OnDrawingSegmentSelected;
            WktEditorExtension.IsSelectedPointAtExtremityChanged += OnSelectedPointAtExtremityChanged;
            WktEditorExtension.IsCreatingNewShapeChanged += OnCreatingNewShapeChanged;
            WktEditorExtension.IsPlacingPointChanged += OnIsPlacingPointChanged;
            WktEditorExtension.EditionShapesCleared += OnEditionShapesCleared;
            WktEditorViewModel.EditionShapesChanged += OnEditionShapesChanged;
            WktEditorViewModel.DeleteSelectedPoint += OnDeleteSelectedPoint;
            WktEditorViewModel.DeselectPosition += OnDeselectPosition;
            WktEditorViewModel.DeselectSegment += OnDeselectSegment;
            WktEditorViewModel.SplitSelectedSegment += OnSplitSelectedSegment;
            WktEditorViewModel.StartModifySelectedPosition += OnModifySelectedPositionStarted;
            WktEditorViewModel.EndModifySelectedPosition += OnModifySelectedPositionEnded;
            WktEditorViewModel.StartPlaceNewPositions += OnPlaceNewPositionsStarted;
            WktEditorViewModel.PlaceNewPosition += OnPlaceNewPosition;
            WktEditorViewModel.UndoLastPlacedPosition += OnPlaceNewPositionsUndo;
            WktEditorViewModel.EndPlaceNewPositions += OnPlaceNewPositionsEnded;
            WktEditorViewModel.ClearEditionShapes += OnClearEditionShapes;
            WktEditorViewModel.ClearDrawingShape += OnClearDrawingShape;
        }

        /// <summary>
        /// Mirrors the attach step. Extension and map events are detached before edition is turned
        /// off, and view model events are removed from previousVM because the property already
        /// holds the replacement. Ends by clearing the placing-point flag on the map view model.
        /// </summary>
        private void OnWktEditorVMRemoved(IWktEditorViewModel previousVM)
        {
            MapShapeSelected -= OnSelectedMapShape;
            UnitMapClicked -= OnUnitMapClicked;
            WktEditorExtension.DrawingPositionsUpdating -= OnDrawingPositionsUpdated;
            WktEditorExtension.ShapePositionSelected -= OnDrawingPinSelected;
            WktEditorExtension.ShapeSegmentSelected -= OnDrawingSegmentSelected;
            WktEditorExtension.IsSelectedPointAtExtremityChanged -= OnSelectedPointAtExtremityChanged;
            WktEditorExtension.IsCreatingNewShapeChanged -= OnCreatingNewShapeChanged;
            WktEditorExtension.IsPlacingPointChanged -= OnIsPlacingPointChanged;
            WktEditorExtension.EditionShapesCleared -= OnEditionShapesCleared;
            ToggleWktEdition(false);
            previousVM.EditionShapesChanged -= OnEditionShapesChanged;
            previousVM.DeleteSelectedPoint -= OnDeleteSelectedPoint;
            previousVM.DeselectPosition -= OnDeselectPosition;
            previousVM.DeselectSegment -= OnDeselectSegment;
            previousVM.SplitSelectedSegment -= OnSplitSelectedSegment;
            previousVM.StartModifySelectedPosition -= OnModifySelectedPositionStarted;
            previousVM.EndModifySelectedPosition -= OnModifySelectedPositionEnded;
            previousVM.StartPlaceNewPositions -= OnPlaceNewPositionsStarted;
            previousVM.PlaceNewPosition -= OnPlaceNewPosition;
            previousVM.UndoLastPlacedPosition -= OnPlaceNewPositionsUndo;
            previousVM.EndPlaceNewPositions -= OnPlaceNewPositionsEnded;
            previousVM.ClearEditionShapes -= OnClearEditionShapes;
            previousVM.ClearDrawingShape -= OnClearDrawingShape;
            ViewModel.IsPlacingPoint = false;
        }

        /// <summary>
        /// Wires a subset of the editor's events. Point and segment selection, delete, split,
        /// modify and the ClearDrawingShape command are not connected for measuring.
        /// </summary>
        public void OnWktMeasureVMSetted()
        {
            ToggleWktEdition(true);
            MapShapeSelected += OnSelectedMapShape;
            UnitMapClicked += OnUnitMapClicked;
            WktEditorExtension.DrawingPositionsUpdating += OnDrawingPositionsUpdated;
            WktEditorExtension.IsSelectedPointAtExtremityChanged += OnSelectedPointAtExtremityChanged;
            WktEditorExtension.IsCreatingNewShapeChanged += OnCreatingNewShapeChanged;
            WktEditorExtension.IsPlacingPointChanged += OnIsPlacingPointChanged;
            WktEditorExtension.EditionShapesCleared += OnEditionShapesCleared;
            WktMeasureViewModel.StartPlaceNewPositions += OnPlaceNewPositionsStarted;
            WktMeasureViewModel.PlaceNewPosition += OnPlaceNewPosition;
            WktMeasureViewModel.UndoLastPlacedPosition += OnPlaceNewPositionsUndo;
            WktMeasureViewModel.EndPlaceNewPositions += OnPlaceNewPositionsEnded;
            WktMeasureViewModel.ClearEditionShapes += OnClearEditionShapes;
        }

        /// <summary>
        /// Removes exactly the subscriptions added for measuring, from previousVM, then clears the
        /// placing-point flag on the map view model.
        /// </summary>
        private void OnWktMeasureVMRemoved(IWktMeasureViewModel previousVM)
        {
            MapShapeSelected -= OnSelectedMapShape;
            UnitMapClicked -= OnUnitMapClicked;
            WktEditorExtension.DrawingPositionsUpdating -= OnDrawingPositionsUpdated;
            WktEditorExtension.IsSelectedPointAtExtremityChanged -= OnSelectedPointAtExtremityChanged;
            WktEditorExtension.IsCreatingNewShapeChanged -= OnCreatingNewShapeChanged;
            WktEditorExtension.IsPlacingPointChanged -= OnIsPlacingPointChanged;
            WktEditorExtension.EditionShapesCleared -= OnEditionShapesCleared;
            ToggleWktEdition(false);
            previousVM.StartPlaceNewPositions -= OnPlaceNewPositionsStarted;
            previousVM.PlaceNewPosition -= OnPlaceNewPosition;
            previousVM.UndoLastPlacedPosition -= OnPlaceNewPositionsUndo;
            previousVM.EndPlaceNewPositions -= OnPlaceNewPositionsEnded;
            previousVM.ClearEditionShapes -= OnClearEditionShapes;
            ViewModel.IsPlacingPoint = false;
        }

        /// <summary>
        /// Flattens every map shape into its geometric shapes through MapShapeHelper.GetShapes.
        /// </summary>
        public List<IShape> GetShapes()
        {
            return MapShapes.SelectMany(MapShapeHelper.GetShapes).ToList();
        }

        /// <summary>
        /// The map update runs on the main thread. Any exception is reported to AppCenterManager
        /// and not rethrown, so a failed update leaves the shapes as they were at the point of
        /// failure.
        /// </summary>
        private void OnSelvedexObjectsCollectionChanged(object sender, NotifyCollectionUpdatedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // A cleared collection removes every shape. Otherwise the added items are
                    // applied and the removed ones taken away; either list is null when the event
                    // carries no items.
                    if (e.IsCleared)
                        RemoveAllShapes();
                    else
                        UpdateMapShapes(e.NewItems?.Cast<IMapShape>().ToList(), e.OldItems?.Cast<IMapShape>().ToList());

                }
                catch (Exception ex)
                {
                    AppCenterManager.Instance.Report(ex, callerMethod: nameof(OnSelvedexObjectsCollectionChanged));
                }

            });
        }

        /// <summary>
        /// A null or empty list is ignored. Otherwise the shapes are applied to the map, and the
        /// first one is selected unless the map only allows selecting pins.
        /// </summary>
        private void OnEditionShapesChanged(object sender, List<IMapShape> shapes)
        {
            if (shapes?.Any() != true)
                return;
            UpdateMapShapes(shapes);
            if (InteractionMode != MapInteractionMode.SelectPinOnly)
                SelectMapShape(shapes.First());
        }

        #region Events observer

        /// <summary>
        /// Each handler in this region turns one view model command into a single call on the
        /// editing extension.
        /// </summary>
        private void OnDeleteSelectedPoint(object sender, EventArgs a) => WktEditorExtension.DeleteSelectedPoint();

        private void OnDeselectPosition(object sender, EventArgs a) => WktEditorExtension.ClearPositionSelection();

        private void OnDeselectSegment(object sender, EventArgs a) => WktEditorExtension.InvokeSegmentDeselecting();

        private void OnSplitSelectedSegment(object sender, EventArgs a) => WktEditorExtension.SplitSelectedSegment();

        private void OnModifySelectedPositionStarted(object sender, EventArgs a) => WktEditorExtension.StartEditSelectedPoint();

        private void OnModifySelectedPositionEnded(object sender, bool e) => WktEditorExtension.EndEditSelectedPoint(e);

        private void OnPlaceNewPositionsStarted(object sender, bool e) => WktEditorExtension.StartPlaceNewPositions(e);

        private void OnPlaceNewPosition(object sender, EventArgs a) => WktEditorExtension.PlaceNewPosition();

        private void OnPlaceNewPositionsUndo(object sender, EventArgs a) => WktEditorExtension.UndoPlaceNewPosition();

        private void OnPlaceNewPositionsEnded(object sender, bool e) => WktEditorExtension.EndPlaceNewPositions(e);

        /// <summary>
        /// Removes every map shape flagged as being edited, then clears the drawing shape and the
        /// preview, and deselects any segment and position.
        /// </summary>
        private void OnClearEditionShapes(object sender, EventArgs e)
        {
            UpdateMapShapes(mapShapesToRemove: MapShapes.Where(s => s.IsEditing).ToList());
            WktEditorExtension.ClearDrawingShape();
            WktEditorExtension.InvokePreviewShapeCleared();
            WktEditorExtension.InvokeSegmentDeselecting();
            WktEditorExtension.InvokePositionDeselecting();
        }

        /// <summary>
        /// Lighter than clearing all edition shapes: the shapes on the map and the segment
        /// selection are left untouched.
        /// </summary>
        private void OnClearDrawingShape(object sender, EventArgs e)
        {
            WktEditorExtension.ClearDrawingShape();
            WktEditorExtension.InvokePositionDeselecting();
        }

        /// <summary>
        /// The map view model gets the selected shape's positions converted to map coordinates,
        /// while the messenger and the WKT view models get the raw point list from the event.
        /// </summary>
        private void OnDrawingPositionsUpdated(object sender, List<UnitPoint> e)
        {
            ViewModel.DrawingPositions = WktEditorExtension.SelectedShapePositions.Select(d => d.Position.ToMapCoordinates()).ToList();
            MessageHelper.MapMessageHelper.SendDrawingPositionsChanged(e);
            if (IsWktEdionActivated)
                WktEditorViewModel.DrawingPositions = e;
            if (IsWktMeasureActivated)
                WktMeasureViewModel.DrawingPositions = e;
        }

        /// <summary>
        /// Pushes the updated shape list to the map view model first, then to any active WKT view
        /// model.
        /// </summary>
        private void OnMapElementsUpdated(object sender, List<IMapShape> e)
        {
            ViewModel.MapElements = e;
            if (IsWktEdionActivated)
                WktEditorViewModel.OnMapElementsUpdated(e);
            if (IsWktMeasureActivated)
                WktMeasureViewModel.OnMapElementsUpdated(e);
        }

        private void OnUnitMapClicked(object sender, EventArgs e)
        {
            if (IsWktEdionActivated)
                WktEditorViewModel.OnMapClicked();
            if (IsWktMeasureActivated)
                WktMeasureViewModel.OnMapClicked();
        }

        /// <summary>
        /// Only the editor tracks shape selection; measuring does not.
        /// </summary>
        private void OnSelectedMapShape(object sender, IMapShape e)
        {
            if (IsWktEdionActivated)
                WktEditorViewModel.OnSelectedMapShapeChanged(e);
        }

        /// <summary>
        /// The event argument is passed through as the selected position's integer index.
        /// </summary>
        private void OnDrawingPinSelected(object sender, int e)
        {
            if (IsWktEdionActivated)
                WktEditorViewModel.OnSelectedPositionChanged(e);
        }

        private void OnDrawingSegmentSelected(object sender, EventArgs e)
        {
            if (IsWktEdionActivated)
                WktEditorViewModel.OnSegmentSelected();
        }

        private void OnSelectedPointAtExtremityChanged(object sender, bool isAtExtremity)
        {
            if (IsWktEdionActivated)
                WktEditorViewModel.IsSelectedPointAtExtremity = isAtExtremity;
            if (IsWktMeasureActivated)
                WktMeasureViewModel.IsSelectedPointAtExtremity = isAtExtremity;
        }

        private void OnCreatingNewShapeChanged(object sender, bool isCreatingShape)
        {
            if (IsWktEdionActivated)
                WktEditorViewModel.IsCreatingNewShape = isCreatingShape;
            if (IsWktMeasureActivated)
                WktMeasureViewModel.IsCreatingNewShape = isCreatingShape;

        }

        /// <summary>
        /// The map view model always gets the flag. Of the two WKT view models, only the editor
        /// receives it.
        /// </summary>
        private void OnIsPlacingPointChanged(object sender, bool isPlacingPoint)
        {
            ViewModel.IsPlacingPoint = isPlacingPoint;
            if (IsWktEdionActivated)
                WktEditorViewModel.IsPlacingPoints = isPlacingPoint;

        }

        private void OnEditionShapesCleared(object sender, EventArgs e)
        {
            if (IsWktEdionActivated)
                WktEditorViewModel.OnEditionShapesCleared();
            if (IsWktMeasureActivated)
                WktMeasureViewModel.OnEditionShapesCleared();
        }

        /// <summary>
        /// Reached through the messenger, which can fire while no editing extension exists; in that
        /// case nothing is done.
        /// </summary>
        private void ResetDrawingShapes(object obj)
        {
            if (WktEditorExtension == null)
                return;

            WktEditorExtension.ClearDrawingShape();
            WktEditorExtension.InvokePreviewShapeCleared();
        }

        /// <summary>
        /// Same guard as for resetting: undo is ignored when no editing extension exists.
        /// </summary>
        private void UndoLastDrawingChange(object obj)
        {
            if (WktEditorExtension == null)
                return;

            WktEditorExtension.Undo();
        }
        #endregion

        /// <summary>
        /// Only exact SelvedexObjectSummary instances get an icon; subclasses and null are skipped.
        /// </summary>
        public override async Task FillIconPath(IMapShape mapObject)
        {
            if (mapObject?.GetType() != typeof(SelvedexObjectSummary))
                return;

            var objectForm = (SelvedexObjectSummary)mapObject;
            // The icon path is awaited from the form definition cache and then written onto the
            // same summary object.
            var icon = await FormDefinitionCacheManager.Instance.GetIconFullPath((SelvedexObjectSummary)mapObject);
            objectForm.IconFullPath = icon;
        }

        /// <summary>
        /// Relays the application's online-state message to the base class's notification.
        /// </summary>
        private void OnIsOnlineChanged(bool isOnline) => InvokeIsOnlineChanged(isOnline);
    }
}
