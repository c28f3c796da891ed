/*
 * Drives a map tool that measures either a path length or a polygon area. LoadMenuGraph builds a
 * state graph that maps menu actions to moves between WktMeasureState values and raises the events
 * the map view reacts to: start placing positions, place one, undo, end, and clear shapes. The
 * view reports back through DrawingPositions in distance mode and OnMapElementsUpdated in surface
 * mode, and both recompute MeasureValue and the command flags. Init must run first. It puts the
 * map in distance mode and calls CreateFirstShape, which silently sends the current mode's switch
 * action and then sends Start. Changing mode clears the shapes and restarts through the same path.
 */
using LanraVel.Common.Model.Enums.Map;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unit.Client.Common.Map.Control;
using Unit.Common.Framework.Graph;
using Unit.Common.Model.Map.MapElements;
using Unit.Common.Tools.Map;
using Unit.Common.Tools.Map.Coordinates;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using UnitPoint = Unit.Common.Model.Map.Shapes.UnitPoint;

namespace LanraVel.Client.Common.ViewModels.Map
{
    public class WktMeasureViewModel : WktBaseViewModel<WktMeasureState>, IWktMeasureViewModel
    {
        #region Private properties

        string _measureValue;
        bool _isSelectedPointAtExtremity;
        List<UnitPoint> _drawingPositions = new List<UnitPoint>();
        bool _isCreateNewShapeValid;
        bool _isCreatingNewShape;
        bool _canUndoLastPlacedPosition;
        bool _canResetMeasurement;

        /// <summary>
        /// This is looked up from the locator on every access rather than stored.
        /// </summary>
        MapViewModel _mapViewModel => CrossViewModelLocator.Instance.MapViewModel;

        #endregion

        #region Public Properties

        public bool IsViewActive { get; set; }

        public string MeasureValue
        {
            get => _measureValue;
            set => Set(ref _measureValue, value);
        }

        public bool IsSelectedPointAtExtremity
        {
            get => _isSelectedPointAtExtremity;
            set => Set(ref _isSelectedPointAtExtremity, value);
        }

        public bool IsCreateNewShapeValid
        {
            get => _isCreateNewShapeValid;
            set => Set(ref _isCreateNewShapeValid, value);
        }

        public bool IsCreatingNewShape
        {
            get => _isCreatingNewShape;
            set
            {
                Set(ref _isCreatingNewShape, value);
                // Validity depends on this flag, the map mode and DrawingPositions, so it is
                // recomputed here and again whenever DrawingPositions is set.
                IsCreateNewShapeValid = CheckIsCreatingNewShapeValid(_isCreatingNewShape, _mapViewModel.MapInteractionMode, DrawingPositions);
            }
        }

        public bool CanUndoLastPlacedPosition
        {
            get => _canUndoLastPlacedPosition;
            set => Set(ref _canUndoLastPlacedPosition, value);
        }

        void UpdateCanUndoLastPlacedPosition(List<UnitPoint> drawingPositions, bool isSelectedPointAtExtremity)
        {
            // With the selected point at an extremity, undo needs at least two positions;
            // otherwise one is enough. For example, a count of 1 gives false when at an extremity
            // and true when not.
            CanUndoLastPlacedPosition = isSelectedPointAtExtremity && drawingPositions.Count > 1
                                     || !isSelectedPointAtExtremity && !(drawingPositions.Count < 1);
        }

        public bool CanResetMeasurement
        {
            get => _canResetMeasurement;
            set => Set(ref _canResetMeasurement, value);
        }

        void UpdateCanResetMeasurement(List<UnitPoint> drawingPositions, MapInteractionMode mapInteractionMode)
        {
            // Distance mode needs at least one position before a reset is allowed. Surface mode
            // always allows it, and any other mode never does.
            CanResetMeasurement = mapInteractionMode == MapInteractionMode.measuringDistance && drawingPositions.Count > 0
                                     || mapInteractionMode == MapInteractionMode.measuringSurface;
        }

        /// <summary>
        /// The new list is stored before any flag is derived from it. Only distance mode updates
        /// the measure from here; surface mode is measured in OnMapElementsUpdated.
        /// </summary>
        public List<UnitPoint> DrawingPositions
        {
            get => _drawingPositions;
            set
            {
                Set(ref _drawingPositions, value);
                IsCreateNewShapeValid = CheckIsCreatingNewShapeValid(_isCreatingNewShape, _mapViewModel.MapInteractionMode, DrawingPositions);
                UpdateCanUndoLastPlacedPosition(_drawingPositions, IsSelectedPointAtExtremity);
                UpdateCanResetMeasurement(_drawingPositions, _mapViewModel.MapInteractionMode);

                if (_mapViewModel.MapInteractionMode == MapInteractionMode.measuringDistance)
                    UpdateMeasurementMessage(_drawingPositions);
            }
        }

        #endregion

        #region Events

        public event EventHandler<bool> StartPlaceNewPositions;
        void StartPlaceNewPositionsInvoke(bool isNewShape) => StartPlaceNewPositions?.Invoke(this, isNewShape);

        public event EventHandler PlaceNewPosition;
        void PlaceNewPositionInvoke() => PlaceNewPosition?.Invoke(this, EventArgs.Empty);

        public event EventHandler UndoLastPlacedPosition;
        void UndoLastPlacedPositionInvoke() => UndoLastPlacedPosition?.Invoke(this, EventArgs.Empty);

        public event EventHandler<bool> EndPlaceNewPositions;
        void EndPlaceNewPositionsInvoke(bool isModificationValidate) => EndPlaceNewPositions?.Invoke(this, isModificationValidate);

        public event EventHandler ClearEditionShapes;
        void ClearEditionShapesInvoke() => ClearEditionShapes?.Invoke(this, EventArgs.Empty);

        #endregion

        #region Commands

        #region Menu Commands

        public Command<WktMeasureAction> MenuActionCommand { get; }

        #endregion

        #endregion

        public event EventHandler EndMeasure;

        /// <summary>
        /// MeasureValue is cleared before EndMeasure is raised.
        /// </summary>
        void EndMeasureInvoke()
        {
            MeasureValue = null;
            EndMeasure?.Invoke(this, EventArgs.Empty);
        }

        #region Constructors

        public WktMeasureViewModel()
        {
            MenuActionCommand = new Command<WktMeasureAction>(MenuActionCommandExecuted);
        }

        ~WktMeasureViewModel()
        {
        }

        #endregion

        #region Public methods

        /// <summary>
        /// The map mode is set before CreateFirstShape so that it starts the distance-mode path.
        /// CreateFirstShape is async void, so _isLoaded becomes true while its actions may still be
        /// running.
        /// </summary>
        public void Init()
        {
            _mapViewModel.MapInteractionMode = MapInteractionMode.measuringDistance;

            CreateFirstShape();

            _isLoaded = true;
        }

        #endregion

        #region Private methods

        protected override void LoadMenuGraph()
        {
            // The graph starts in Initial. Every enum value is added as a node before any edge is
            // added.
            _graph = new Graph<WktMeasureState>(WktMeasureState.Initial);

            // Init graph
            Enum.GetValues(typeof(WktMeasureState))
                .Cast<WktMeasureState>()
                .ForEach(_graph.AddNode);

            // Add measurement
            _graph.AddEdge(WktMeasureState.Initial, WktMeasureState.WktMeasure, WktMeasureAction.Start.ToString(),
                () => { StartPlaceNewPositionsInvoke(true); });

            // In WktMeasure, the actions Ok, Back, Cancel and ResetMeasurement all loop back to
            // the same state, so cancelling ends the measure without leaving it.
            _graph.AddEdge(WktMeasureState.WktMeasure, WktMeasureState.WktMeasure, WktMeasureAction.Ok.ToString(),
                PlaceNewPositionInvoke);

            _graph.AddEdge(WktMeasureState.WktMeasure, WktMeasureState.WktMeasure, WktMeasureAction.Back.ToString(),
                UndoLastPlacedPositionInvoke);


            _graph.AddEdge(WktMeasureState.WktMeasure, WktMeasureState.WktMeasure, WktMeasureAction.Cancel.ToString(),
                EndMeasureInvoke);

            _graph.AddEdge(WktMeasureState.WktMeasure, WktMeasureState.WktMeasure, WktMeasureAction.ResetMeasurement.ToString(),
                ClearMeasurement);

            // In surface mode, ResetMeasurement is wired only from WktPolygon. It clears the
            // shapes, starts a new polygon and moves to WktPolygoneDrawing.
            _graph.AddEdge(WktMeasureState.WktPolygon, WktMeasureState.WktPolygoneDrawing, WktMeasureAction.ResetMeasurement.ToString(),
                ResetPolygon);

            _graph.AddEdge(WktMeasureState.WktPolygon, WktMeasureState.WktPolygon, WktMeasureAction.Cancel.ToString(),
                EndMeasureInvoke);

            // Add shape
            _graph.AddEdge(WktMeasureState.WktPolygon, WktMeasureState.WktPolygoneDrawing, WktMeasureAction.Start.ToString(),
                () => { StartPlaceNewPositionsInvoke(true); });

            _graph.AddEdge(WktMeasureState.WktPolygoneDrawing, WktMeasureState.WktPolygoneDrawing, WktMeasureAction.Ok.ToString(),
                PlaceNewPositionInvoke);

            _graph.AddEdge(WktMeasureState.WktPolygoneDrawing, WktMeasureState.WktPolygoneDrawing, WktMeasureAction.Back.ToString(),
                UndoLastPlacedPositionInvoke);

            // Backup ends placing with true and returns to WktPolygon, where Start can begin
            // another polygon.
            _graph.AddEdge(WktMeasureState.WktPolygoneDrawing, WktMeasureState.WktPolygon, WktMeasureAction.Backup.ToString(),
                () => { EndPlaceNewPositionsInvoke(true); });

            _graph.AddEdge(WktMeasureState.WktPolygoneDrawing, WktMeasureState.WktPolygoneDrawing, WktMeasureAction.Cancel.ToString(),
                EndMeasureInvoke);

            // Interaction mode
            Enum.GetValues(typeof(WktMeasureState))
                .Cast<WktMeasureState>()
                .ForEach(m =>
                {
                    // Every state gets one edge to Initial for SwitchMeasureMode and one edge to
                    // WktPolygon for SwitchSurfaceMode. Each edge is guarded by
                    // ChangingInteractionModeGuard and sets the matching map mode.
                    _graph.AddEdge(m, WktMeasureState.Initial, WktMeasureAction.SwitchMeasureMode.ToString(),
                        () => { UpdateMapInteractionMode(MapInteractionMode.measuringDistance); },
                        ChangingInteractionModeGuard);
                });

            Enum.GetValues(typeof(WktMeasureState))
                .Cast<WktMeasureState>()
                .ForEach(m =>
                {
                    _graph.AddEdge(m, WktMeasureState.WktPolygon, WktMeasureAction.SwitchSurfaceMode.ToString(),
                        () => { UpdateMapInteractionMode(MapInteractionMode.measuringSurface); },
                        ChangingInteractionModeGuard);
                });
        }

        /// <summary>
        /// Nothing happens if the mode is unchanged. Otherwise the old value is cleared, the mode
        /// is set before the shapes are cleared, and CreateFirstShape then reads the new mode.
        /// </summary>
        void UpdateMapInteractionMode(MapInteractionMode interactionMode)
        {
            if (interactionMode == _mapViewModel.MapInteractionMode)
                return;

            MeasureValue = null;

            _mapViewModel.MapInteractionMode = interactionMode;
            ClearEditionShapes?.Invoke(this, EventArgs.Empty);
            CreateFirstShape();
        }

        void ResetPolygon()
        {
            ClearMeasurement();
            StartPlaceNewPositionsInvoke(true);
        }

        void ClearMeasurement()
        {
            MeasureValue = null;
            ClearEditionShapesInvoke();
        }

        /// <summary>
        /// The guard rejects the switch action that matches the current mode. For example, in
        /// surface mode "SwitchSurfaceMode" returns false and "SwitchMeasureMode" returns true.
        /// </summary>
        Task<bool> ChangingInteractionModeGuard(string menuAction)
        {
            if (menuAction == InteractionModeToActionMenu(_mapViewModel.MapInteractionMode).ToString())
                return Task.FromResult(false);

            return Task.FromResult(true);
        }

        async void MenuActionCommandExecuted(WktMeasureAction action)
        {
            await MenuActionExecute(action);
        }

        public void OnEditionShapesCleared()
        {
            CreateFirstShape();
        }

        /// <summary>
        /// All shapes are stored, but only the first one flagged as editing is measured, and only
        /// in surface mode.
        /// </summary>
        public void OnMapElementsUpdated(List<IMapShape> mapShapes)
        {
            MapElements = mapShapes;

            var editedShape = mapShapes.FirstOrDefault(s => s.IsEditing);
            if (_mapViewModel.MapInteractionMode == MapInteractionMode.measuringSurface && !(editedShape is null))
                UpdateMeasurementMessage(MapShapeHelper.GetPoints(editedShape));
        }

        public async void OnMapClicked()
        {
            // A map click replays the current mode's switch action with silency false.
            await MenuActionExecute(InteractionModeToActionMenu(_mapViewModel.MapInteractionMode), silency: false, force: true);
        }

        /// <summary>
        /// Distances are summed segment by segment in kilometres, and totals under 3 are shown in
        /// metres. For example, 2.5 becomes "2,500 m" and 4.2 becomes "4.20 km". An area under 1 is
        /// multiplied by 1,000,000 and shown in m², so 0.0042 becomes "4,200 m²".
        /// </summary>
        void UpdateMeasurementMessage(List<UnitPoint> geopath)
        {
            if (_mapViewModel.MapInteractionMode != MapInteractionMode.measuringDistance &&
                _mapViewModel.MapInteractionMode != MapInteractionMode.measuringSurface)
                return;

            MeasureValue = null;

            double value = 0;
            string unit = "";

            switch (_mapViewModel.MapInteractionMode)
            {
                case MapInteractionMode.measuringDistance:
                    // A path needs at least two points and a polygon at least three. Below that
                    // the method returns with MeasureValue already cleared.
                    if (geopath.Count < 2)
                        return;

                    for (int i = 0; i < geopath.Count - 1; i++)
                        value += MapCoordinatesHelper.GetKmDistanceFromWgs84(geopath[i], geopath[i + 1]);
                    if (value < 3)
                    {
                        unit = "m";
                        value *= 1000;
                    }
                    else
                    {
                        unit = "km";
                    }
                    break;
                case MapInteractionMode.measuringSurface:
                    if (geopath.Count < 3)
                        return;

                    // The area is signed, so its absolute value is taken and either winding order
                    // gives the same result.
                    value = Math.Abs(MapCoordinatesHelper.ComputeSignedArea(geopath));
                    if (value < 1)
                    {
                        unit = "m²";
                        value *= 1000000;
                    }
                    else
                        unit = "km2";
                    break;
                default:
                    break;
            }

            // Precision falls as the value grows: two decimals under 10, one decimal under 100,
            // and none above.
            if (value < 0)
            {
                MeasureValue = $"n/a {unit}";
            }
            else if (value < 10)
            {
                MeasureValue = $"{value:N2} {unit}";
            }
            else if (value < 100)
            {
                MeasureValue = $"{value:N1} {unit}";
            }
            else
            {
                MeasureValue = $"{value:N0} {unit}";
            }
        }

        /// <summary>
        /// The forced, silent switch action moves the graph to the mode's base state, Initial or
        /// WktPolygon. Start then moves it to WktMeasure or WktPolygoneDrawing and raises
        /// StartPlaceNewPositions with true. Because the method is async void, callers do not wait
        /// for either step.
        /// </summary>
        async void CreateFirstShape()
        {
            WktMeasureAction measuringMenuAction = InteractionModeToActionMenu(_mapViewModel.MapInteractionMode);
            await MenuActionExecute(measuringMenuAction, silency: true, force: true);
            await MenuActionExecute(WktMeasureAction.Start);
        }

        /// <summary>
        /// Any mode other than measuringSurface maps to SwitchMeasureMode.
        /// </summary>
        WktMeasureAction InteractionModeToActionMenu(MapInteractionMode interactionMode)
        {
            return interactionMode == MapInteractionMode.measuringSurface
                ? WktMeasureAction.SwitchSurfaceMode
                : WktMeasureAction.SwitchMeasureMode;
        }
}

#endregion
}
