/*
 * Edits WKT geometry on a shared map view model: Init parses the input WKT into map shapes, picks
 * an interaction mode (none, polygon or multipolygon) and either shows the existing shapes or
 * starts drawing a first one. LoadMenuGraph builds a state graph over WktEditorState whose edges
 * pair a WktEditorAction name with a handler and an optional async guard; menu commands, map
 * clicks and selection callbacks all go through MenuActionExecute to walk that graph. Most
 * handlers only raise events for the map view, which reports back through OnMapElementsUpdated so
 * HasChanges and IsEditionShapeValid are recomputed. Editing ends in EndEditing, which raises
 * EndEdit and then passes a WktEditionOutput to the input's Callback. The graph must exist before
 * Init runs, since Init restricts its actions in read-only mode.
 */
using LanraVel.Client.Common.Models.Map.WktEdition;
using LanraVel.Client.Common.Tools;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Common.Model.Enums.Map;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unit.Client.Common.Map;
using Unit.Client.Common.Map.Control;
using LanraVel.Client.Common.Resources;
using Unit.Common.Tools.Map;
using Unit.Common.Model.Map.MapElements;
using Unit.Common.Model.Map.Shapes;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace LanraVel.Client.Common.ViewModels.Map
{
    public class WktEditorViewModel : WktBaseViewModel<WktEditorState>, IWktEditorViewModel
    {
        private bool _isEditionShapeValid;
        private bool _canCancelModification = true;
        private bool _canUndoLastPlacedPosition = true;
        private bool _canDeleteGeometries = true;
        private bool _hasChanges;
        private bool _isSelectedPointAtExtremity;
        private bool _isCreateNewShapeValid;
        private bool _isCreatingNewShape;
        private bool _isPlacingPositions;
        /// <summary>
        /// Starts as an empty list, so the Count and Any checks run from the setter have a list to
        /// read before the view assigns positions.
        /// </summary>
        private List<UnitPoint> _drawingPositions = new List<UnitPoint>();

        /// <summary>
        /// Read from the locator on each access rather than kept in a field, so it always follows
        /// the locator's current MapViewModel.
        /// </summary>
        private MapViewModel _mapViewModel { get => CrossViewModelLocator.Instance.MapViewModel; }

        /// <summary>
        /// Parameters given to Init; ValidatePoint, ValidateGeometries and DeleteGeometries return
        /// early while it is null, and its Callback receives the edition result.
        /// </summary>
        private WktEditionInput _input { get; set; }
        public Guid? CurrentlyEditingObjectId { get; set; }
        /// <summary>
        /// Set by ChangeTrackerGuard when the user chooses to discard, then copied into
        /// DiscardChanges by GetWktEditionOutput.
        /// </summary>
        private bool _discardChanges { get; set; }

        public bool IsViewActive { get; set; }
        /// <summary>
        /// Set by Init; when true, CanDeleteGeometries is false, UpdateMapInteractionMode ignores
        /// mode changes and the graph keeps only the Quit action.
        /// </summary>
        public bool IsReadOnly { get; set; }
        /// <summary>
        /// When false, GetWktEditionOutput marks the output as discarded and leaves its WKT unset.
        /// </summary>
        public bool IsEditionShapeValid
        {
            get => _isEditionShapeValid;
            set => Set(ref _isEditionShapeValid, value);
        }
        /// <summary>
        /// Set by UpdateHasChanges; ChangeTrackerGuard shows a prompt only while this is true.
        /// </summary>
        public bool HasChanges
        {
            get => _hasChanges;
            set => Set(ref _hasChanges, value);
        }
        private void UpdateIsEditionShapeValid()
        {
            IsEditionShapeValid = CheckMapElementsValids();
        }

        /// <summary>
        /// Read by UpdateCanUndoLastPlacedPosition when DrawingPositions is assigned; setting this
        /// property on its own does not refresh CanUndoLastPlacedPosition.
        /// </summary>
        public bool IsSelectedPointAtExtremity { get => _isSelectedPointAtExtremity; set => Set(ref _isSelectedPointAtExtremity, value); }
        public bool IsCreateNewShapeValid { get => _isCreateNewShapeValid; set => Set(ref _isCreateNewShapeValid, value); }
        /// <summary>
        /// The setter recomputes IsCreateNewShapeValid from the new flag, the current map
        /// interaction mode and DrawingPositions.
        /// </summary>
        public bool IsCreatingNewShape
        {
            get => _isCreatingNewShape;
            set
            {
                Set(ref _isCreatingNewShape, value);
                IsCreateNewShapeValid = CheckIsCreatingNewShapeValid(_isCreatingNewShape, _mapViewModel.MapInteractionMode, DrawingPositions);
            }
        }
        public bool CanCancelModification
        {
            get => _canCancelModification;
            set => Set(ref _canCancelModification, value);
        }
        /// <summary>
        /// True when nothing has been drawn yet, or while a new shape is being created or points
        /// are being placed; for example, three drawn positions with neither flag set gives false.
        /// </summary>
        private void UpdateCanCancelModification(List<UnitPoint> drawingPositions)
        {
            CanCancelModification = !drawingPositions.Any() || IsCreatingNewShape || IsPlacingPoints;
        }
        public bool CanUndoLastPlacedPosition { get => _canUndoLastPlacedPosition; set => Set(ref _canUndoLastPlacedPosition, value); }
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this reads (extremity &amp;&amp; count &gt; 1) ||
        /// (!extremity &amp;&amp; count &gt;= 1): with an extremity selected, one position gives
        /// false and two give true; without one, a single position is enough; an empty list always
        /// gives false.
        /// </summary>
        private void UpdateCanUndoLastPlacedPosition(List<UnitPoint> drawingPositions, bool isSelectedPointAtExtremity)
        {
            CanUndoLastPlacedPosition = isSelectedPointAtExtremity && drawingPositions.Count > 1 || (!isSelectedPointAtExtremity && !(drawingPositions.Count < 1));
        }
        public bool CanDeleteGeometries
        {
            get => _canDeleteGeometries;
            set => Set(ref _canDeleteGeometries, value);
        }
        /// <summary>
        /// Only assignment runs the three updates below; adding to or removing from the current
        /// list in place leaves the derived flags as they were.
        /// </summary>
        public List<UnitPoint> DrawingPositions
        {
            get => _drawingPositions;
            set
            {
                Set(ref _drawingPositions, value);
                IsCreateNewShapeValid = CheckIsCreatingNewShapeValid(_isCreatingNewShape, _mapViewModel.MapInteractionMode, DrawingPositions);
                UpdateCanCancelModification(_drawingPositions);
                UpdateCanUndoLastPlacedPosition(_drawingPositions, IsSelectedPointAtExtremity);
            }
        }
        /// <summary>
        /// Setting this also re-checks the edition shapes' validity.
        /// </summary>
        public bool IsPlacingPoints
        {
            get => _isPlacingPositions;
            set
            {
                Set(ref _isPlacingPositions, value);
                UpdateIsEditionShapeValid();
            }
        }

        /// <summary>
        /// Evènement qui indique que les formes en cours d'édition ont changé, à l'initialisation de l'éditeur.
        /// Cet évènement est lancé avec la nouvelle collection de formes en cours d'édition.
        /// </summary>
        public event EventHandler<List<IMapShape>> EditionShapesChanged;

        /// <summary>
        /// Evènement qui demande de supprimer le point selectionné
        /// </summary>
        public event EventHandler DeleteSelectedPoint;
        /// <summary>
        /// Each private ...Invoke helper raises its event through ?. so nothing happens when no
        /// handler is attached; these helpers serve as handlers on graph edges.
        /// </summary>
        private void DeleteSelectedPointInvoke()
        {
            DeleteSelectedPoint?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Evènement qui demande de deselectionner le point selectionné
        /// </summary>
        public event EventHandler DeselectPosition;
        private void DeselectPositionInvoke()
        {
            DeselectPosition?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Evènement qui demande de deselectionner le segment selectionné
        /// </summary>
        public event EventHandler DeselectSegment;
        private void DeselectSegmentInvoke()
        {
            DeselectSegment?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Evènement qui demande de scinder le segment selectionné pour ajouter un noeud
        /// </summary>
        public event EventHandler SplitSelectedSegment;
        private void SplitSelectedSegmentInvoke()
        {
            SplitSelectedSegment?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Evènement qui demande de commencer a modifier le point selectionné
        /// </summary>
        public event EventHandler StartModifySelectedPosition;
        private void StartModifySelectedPositionInvoke()
        {
            StartModifySelectedPosition?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Evènement qui demande de finir de modifier le point selectionné
        /// </summary>
        public event EventHandler<bool> EndModifySelectedPosition;
        /// <summary>
        /// Called with true from ValidatePosition edges and false from Quit edges out of the moving
        /// states.
        /// </summary>
        private void EndModifySelectedPositionInvoke(bool isModificationValidate)
        {
            EndModifySelectedPosition?.Invoke(this, isModificationValidate);
        }

        /// <summary>
        /// Evenement envoyé lorsqu'on commence à placer des positions
        /// </summary>
        public event EventHandler<bool> StartPlaceNewPositions;
        /// <summary>
        /// True from CreateShape edges when a new shape starts; false from PolygonExtension, which
        /// adds positions to an existing polygon.
        /// </summary>
        private void StartPlaceNewPositionsInvoke(bool isNewShape)
        {
            StartPlaceNewPositions?.Invoke(this, isNewShape);
        }
        /// <summary>
        /// Evènement qui demande d'ajouter un noeud
        /// </summary>
        public event EventHandler PlaceNewPosition;
        private void PlaceNewPositionInvoke()
        {
            PlaceNewPosition?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Evènement qui demande de supprimer le dernier noeud placé
        /// </summary>
        public event EventHandler UndoLastPlacedPosition;
        private void UndoLastPlacedPositionInvoke()
        {
            UndoLastPlacedPosition?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Evenement envoyé lorsqu'on termine de placer des positions
        /// </summary>
        public event EventHandler<bool> EndPlaceNewPositions;
        /// <summary>
        /// True from ValidatePosition edges, false when leaving PolygonExtending with Quit.
        /// </summary>
        private void EndPlaceNewPositionsInvoke(bool isModificationValidate)
        {
            EndPlaceNewPositions?.Invoke(this, isModificationValidate);
        }

        /// <summary>
        /// Evenement envoyé pour effacer les formes en cours d'édition affichées sur la carte
        /// </summary>
        public event EventHandler ClearEditionShapes;
        /// <summary>
        /// Evenement envoyé pour effacer la forme en cours de création sur la carte
        /// </summary>
        public event EventHandler ClearDrawingShape;

        /// <summary>
        /// Runs the chosen action through MenuActionCommandExecuted, with both MenuActionExecute
        /// flags false.
        /// </summary>
        public Command<WktEditorAction> MenuActionCommand { get; }

        /// <summary>
        /// Raised by EndEditing just before the input callback receives the output.
        /// </summary>
        public event EventHandler EndEdit;

        public WktEditorViewModel()
        {
            MenuActionCommand = new Command<WktEditorAction>(MenuActionCommandExecuted);
        }

        ~WktEditorViewModel()
        {
        }

        #region Loading

        /// <summary>
        /// The graph starts in Idle and every enum value becomes a node. Edges are keyed by action
        /// name, so one action does different work per state: Quit in Point validates behind
        /// ChangeTrackerGuard, while Quit in PointSelected only deselects.
        /// </summary>
        protected override void LoadMenuGraph()
        {
            _graph = new Unit.Common.Framework.Graph.Graph<WktEditorState>(WktEditorState.Idle);

            Enum.GetValues(typeof(WktEditorState)).Cast<WktEditorState>().ForEach(_graph.AddNode);

            // Validate and Quit both stay in Point and validate the geometries; only Quit first
            // passes ChangeTrackerGuard, which may prompt when HasChanges is true.
            _graph.AddEdge(WktEditorState.Point, WktEditorState.Point,
                WktEditorAction.Validate.ToString(), () => ValidateGeometries());
            _graph.AddEdge(WktEditorState.Point, WktEditorState.Point,
                WktEditorAction.Quit.ToString(), () => ValidateGeometries(), ChangeTrackerGuard);

            // Selection edges with empty handlers only change state, so the available actions
            // follow what is selected on the map.
            _graph.AddEdge(WktEditorState.Point, WktEditorState.PointSelected,
                WktEditorAction.PositionSelected.ToString(), () => { });

            // In point mode, placing ends with ValidatePosition, which calls ValidatePoint and can
            // finish editing directly.
            _graph.AddEdge(WktEditorState.Point, WktEditorState.PointPlacing, WktEditorAction.CreateShape.ToString(), () =>
            {
                StartPlaceNewPositionsInvoke(true);
            });

            _graph.AddEdge(WktEditorState.PointPlacing, WktEditorState.Point, WktEditorAction.ValidatePosition.ToString(), () =>
            {
                ValidatePoint();
            });
            _graph.AddEdge(WktEditorState.PointPlacing, WktEditorState.Point, WktEditorAction.Quit.ToString(), () =>
            {
                ValidateGeometries();
            }, ChangeTrackerGuard);

            // From a selected point, Quit deselects and DeletePosition removes it; both return to
            // Point.
            _graph.AddEdge(WktEditorState.PointSelected, WktEditorState.Point, WktEditorAction.Quit.ToString(), DeselectPositionInvoke);
            _graph.AddEdge(WktEditorState.PointSelected, WktEditorState.Point, WktEditorAction.DeletePosition.ToString(), DeleteSelectedPointInvoke);

            _graph.AddEdge(WktEditorState.PointSelected, WktEditorState.PointMoving, WktEditorAction.ModifyPosition.ToString(), StartModifySelectedPositionInvoke);

            // Leaving PointMoving tells the view whether the move was validated (true) or quit
            // (false).
            _graph.AddEdge(WktEditorState.PointMoving, WktEditorState.Point, WktEditorAction.ValidatePosition.ToString(), () =>
            {
                EndModifySelectedPositionInvoke(true);
            });
            _graph.AddEdge(WktEditorState.PointMoving, WktEditorState.Point, WktEditorAction.Quit.ToString(), () =>
            {
                EndModifySelectedPositionInvoke(false);
            });

            // Polygon states mirror the point ones, adding segment selection, segment splitting
            // and extension of an existing polygon.
            _graph.AddEdge(WktEditorState.Polygon, WktEditorState.Polygon, WktEditorAction.Validate.ToString(), () => ValidateGeometries());
            _graph.AddEdge(WktEditorState.Polygon, WktEditorState.Polygon, WktEditorAction.Quit.ToString(), () => ValidateGeometries(), ChangeTrackerGuard);

            _graph.AddEdge(WktEditorState.Polygon, WktEditorState.PolygonPositionSelected, WktEditorAction.PositionSelected.ToString(), () => { });

            _graph.AddEdge(WktEditorState.PolygonPositionSelected, WktEditorState.Polygon, WktEditorAction.DeletePosition.ToString(), DeleteSelectedPointInvoke);
            _graph.AddEdge(WktEditorState.PolygonPositionSelected, WktEditorState.Polygon, WktEditorAction.Quit.ToString(), DeselectPositionInvoke);

            _graph.AddEdge(WktEditorState.PolygonPositionSelected, WktEditorState.PolygonSegmentSelected, WktEditorAction.SegmentSelected.ToString(), () => { });

            _graph.AddEdge(WktEditorState.PolygonPositionSelected, WktEditorState.PolygonPositionMoving, WktEditorAction.ModifyPosition.ToString(), StartModifySelectedPositionInvoke);

            _graph.AddEdge(WktEditorState.PolygonPositionMoving, WktEditorState.Polygon, WktEditorAction.ValidatePosition.ToString(), () =>
            {
                EndModifySelectedPositionInvoke(true);
            });
            _graph.AddEdge(WktEditorState.PolygonPositionMoving, WktEditorState.Polygon, WktEditorAction.Quit.ToString(), () =>
            {
                EndModifySelectedPositionInvoke(false);
            });

            // Extension starts from a selected position and places positions with isNewShape
            // false.
            _graph.AddEdge(WktEditorState.PolygonPositionSelected, WktEditorState.PolygonExtending, WktEditorAction.PolygonExtension.ToString(), () =>
            {
                StartPlaceNewPositionsInvoke(false);
            });

            // Place and UndoLastPlaced stay in PolygonExtending so several positions can be added
            // or removed before ValidatePosition or Quit returns to Polygon.
            _graph.AddEdge(WktEditorState.PolygonExtending, WktEditorState.PolygonExtending, WktEditorAction.Place.ToString(), PlaceNewPositionInvoke);
            _graph.AddEdge(WktEditorState.PolygonExtending, WktEditorState.PolygonExtending, WktEditorAction.UndoLastPlaced.ToString(), UndoLastPlacedPositionInvoke);
            _graph.AddEdge(WktEditorState.PolygonExtending, WktEditorState.Polygon, WktEditorAction.Quit.ToString(), () =>
            {
                EndPlaceNewPositionsInvoke(false);
            });
            _graph.AddEdge(WktEditorState.PolygonExtending, WktEditorState.Polygon, WktEditorAction.ValidatePosition.ToString(), () =>
            {
                EndPlaceNewPositionsInvoke(true);
            });

            _graph.AddEdge(WktEditorState.Polygon, WktEditorState.PolygonPlacing, WktEditorAction.CreateShape.ToString(), () =>
            {
                StartPlaceNewPositionsInvoke(true);
            });
            _graph.AddEdge(WktEditorState.PolygonPlacing, WktEditorState.PolygonPlacing, WktEditorAction.Place.ToString(), PlaceNewPositionInvoke);
            _graph.AddEdge(WktEditorState.PolygonPlacing, WktEditorState.PolygonPlacing, WktEditorAction.UndoLastPlaced.ToString(), UndoLastPlacedPositionInvoke);
            _graph.AddEdge(WktEditorState.PolygonPlacing, WktEditorState.Polygon, WktEditorAction.ValidatePosition.ToString(), () =>
            {
                EndPlaceNewPositionsInvoke(true);
            });
            // Quit while creating a polygon keeps the state and goes through CancelCreatingShape,
            // which either clears the drawing or, when nothing is drawn, validates after
            // ChangeTrackerGuard.
            _graph.AddEdge(WktEditorState.PolygonPlacing, WktEditorState.PolygonPlacing, WktEditorAction.Quit.ToString(), CancelCreatingShape);

            _graph.AddEdge(WktEditorState.Polygon, WktEditorState.PolygonSegmentSelected, WktEditorAction.SegmentSelected.ToString(), () => { });

            // Splitting the selected segment and quitting both return to Polygon; the view adds
            // the node or clears the selection.
            _graph.AddEdge(WktEditorState.PolygonSegmentSelected, WktEditorState.Polygon, WktEditorAction.SplitSegment.ToString(), SplitSelectedSegmentInvoke);
            _graph.AddEdge(WktEditorState.PolygonSegmentSelected, WktEditorState.Polygon, WktEditorAction.Quit.ToString(), DeselectSegmentInvoke);

            _graph.AddEdge(WktEditorState.PolygonSegmentSelected, WktEditorState.PolygonPositionSelected, WktEditorAction.PositionSelected.ToString(), () => { });

            // Multipolygon states follow the polygon ones except that no extension edge is
            // defined.
            _graph.AddEdge(WktEditorState.MultiPolygon, WktEditorState.MultiPolygon, WktEditorAction.Validate.ToString(), () => ValidateGeometries());
            _graph.AddEdge(WktEditorState.MultiPolygon, WktEditorState.MultiPolygon, WktEditorAction.Quit.ToString(), () => ValidateGeometries(), ChangeTrackerGuard);

            _graph.AddEdge(WktEditorState.MultiPolygon, WktEditorState.MultiPolygonPlacing, WktEditorAction.CreateShape.ToString(), () =>
            {
                StartPlaceNewPositionsInvoke(true);
            });

            _graph.AddEdge(WktEditorState.MultiPolygonPlacing, WktEditorState.MultiPolygonPlacing, WktEditorAction.Place.ToString(), PlaceNewPositionInvoke);
            _graph.AddEdge(WktEditorState.MultiPolygonPlacing, WktEditorState.MultiPolygonPlacing, WktEditorAction.UndoLastPlaced.ToString(), UndoLastPlacedPositionInvoke);
            _graph.AddEdge(WktEditorState.MultiPolygonPlacing, WktEditorState.MultiPolygon, WktEditorAction.ValidatePosition.ToString(), () =>
            {
                EndPlaceNewPositionsInvoke(true);
            });
            _graph.AddEdge(WktEditorState.MultiPolygonPlacing, WktEditorState.MultiPolygonPlacing, WktEditorAction.Quit.ToString(), CancelCreatingShape);

            _graph.AddEdge(WktEditorState.MultiPolygon, WktEditorState.MultiPolygonSegmentSelected, WktEditorAction.SegmentSelected.ToString(), () =>
            {

            });

            _graph.AddEdge(WktEditorState.MultiPolygonSegmentSelected, WktEditorState.MultiPolygon, WktEditorAction.SplitSegment.ToString(), SplitSelectedSegmentInvoke);
            _graph.AddEdge(WktEditorState.MultiPolygonSegmentSelected, WktEditorState.MultiPolygon, WktEditorAction.Quit.ToString(), DeselectSegmentInvoke);

            _graph.AddEdge(WktEditorState.MultiPolygonSegmentSelected, WktEditorState.MultiPolygonPositionSelected, WktEditorAction.PositionSelected.ToString(), () => { });

            _graph.AddEdge(WktEditorState.MultiPolygon, WktEditorState.MultiPolygonPositionSelected, WktEditorAction.PositionSelected.ToString(), () =>
            {

            });

            _graph.AddEdge(WktEditorState.MultiPolygonPositionSelected, WktEditorState.MultiPolygon, WktEditorAction.DeletePosition.ToString(), DeleteSelectedPointInvoke);
            _graph.AddEdge(WktEditorState.MultiPolygonPositionSelected, WktEditorState.MultiPolygon, WktEditorAction.Quit.ToString(), DeselectPositionInvoke);

            // Unlike the polygon case, moving from a selected position to a selected segment here
            // also raises DeselectPosition.
            _graph.AddEdge(WktEditorState.MultiPolygonPositionSelected, WktEditorState.MultiPolygonSegmentSelected, WktEditorAction.SegmentSelected.ToString(), DeselectPositionInvoke);

            _graph.AddEdge(WktEditorState.MultiPolygonPositionSelected, WktEditorState.MultiPolygonPositionMoving, WktEditorAction.ModifyPosition.ToString(), StartModifySelectedPositionInvoke);

            // The bool passed on leaving MultiPolygonPositionMoving matches the other moving
            // states: true on ValidatePosition, false on Quit.
            _graph.AddEdge(WktEditorState.MultiPolygonPositionMoving, WktEditorState.MultiPolygon, WktEditorAction.ValidatePosition.ToString(), () =>
            {
                EndModifySelectedPositionInvoke(true);
            });
            _graph.AddEdge(WktEditorState.MultiPolygonPositionMoving, WktEditorState.MultiPolygon, WktEditorAction.Quit.ToString(), () =>
            {
                EndModifySelectedPositionInvoke(false);
            });

            // From every state, including Idle, each mode action leads to its base state
            // (EditorModeNone to Point) behind ChangingInteractionModeGuard;
            // UpdateMapInteractionMode then clears the shapes and starts a new first shape.
            Enum.GetValues(typeof(WktEditorState)).Cast<WktEditorState>().ForEach(m =>
                _graph.AddEdge(m, WktEditorState.Point, WktEditorAction.EditorModeNone.ToString(), () => UpdateMapInteractionMode(MapInteractionMode.None), ChangingInteractionModeGuard));
            Enum.GetValues(typeof(WktEditorState)).Cast<WktEditorState>().ForEach(m =>
                _graph.AddEdge(m, WktEditorState.Polygon, WktEditorAction.EditorModePoly.ToString(), () => UpdateMapInteractionMode(MapInteractionMode.Poly), ChangingInteractionModeGuard));
            Enum.GetValues(typeof(WktEditorState)).Cast<WktEditorState>().ForEach(m =>
                _graph.AddEdge(m, WktEditorState.MultiPolygon, WktEditorAction.EditorModeMultiPoly.ToString(), () => UpdateMapInteractionMode(MapInteractionMode.MultiPoly), ChangingInteractionModeGuard));

            // DeleteShape is a self-loop on every state behind DeletingShapeGuard; once confirmed,
            // DeleteGeometries ends editing with a null WKT.
            Enum.GetValues(typeof(WktEditorState)).Cast<WktEditorState>().ForEach(m =>
                _graph.AddEdge(m, m, WktEditorAction.DeleteShape.ToString(), DeleteGeometries, DeletingShapeGuard));
        }
        #endregion

        #region Initalisation
        /// <summary>
        /// With no parsed shapes, the mode is set to None and drawing of a first shape starts,
        /// using the default extent if one is given; otherwise the mode follows the shapes, the
        /// view receives them through EditionShapesChanged and the extent fits all their points.
        /// CreateFirstShape and InitIteractionMode are async void, so their work may go on after
        /// Init returns.
        /// </summary>
        public void Init(WktEditionInput wktEditionParams)
        {
            _input = wktEditionParams;

            var mapWkt = WktConverter.GetShapes(wktEditionParams.Wkt).Select(e => new MapWktObject(e)).ToList();

            IsReadOnly = wktEditionParams.IsReadOnly;
            CurrentlyEditingObjectId = wktEditionParams.ObjectId;

            // Deletion needs both a writable editor and the input's permission.
            CanDeleteGeometries = !IsReadOnly && wktEditionParams.CanDeleteGeometries;

            if (!mapWkt.Any())
            {
                // None maps to EditorModeNone in InteractionModeToActionMenu, so the first shape
                // is created in point mode.
                _mapViewModel.MapInteractionMode = MapInteractionMode.None;
                CreateFirstShape();
                if (_input.DefaultMapExtent != null)
                {
                    _mapViewModel.MapExtent = _input.DefaultMapExtent;
                }
            }
            else
            {
                var mapObjects = mapWkt.Select(shape => (IMapShape)shape).ToList();
                InitIteractionMode(mapObjects);
                EditionShapesChanged?.Invoke(this, mapObjects);
                _mapViewModel.MapExtent = MapShapeHelper.GetPoints(mapObjects).ToMapExtent();
            }

            if (IsReadOnly)
            {
                _graph.RestrictActions(new List<string>() { WktEditorAction.Quit.ToString() });
            }

            // Until this is set, ChangingInteractionModeGuard lets mode changes through without a
            // dialog.
            _isLoaded = true;
        }

        /// <summary>
        /// Flattens the shapes, and the first one's type decides the mode: Polygon gives Poly,
        /// MultiPolygon gives MultiPoly, any other type gives None. The map mode is set before the
        /// matching action is executed.
        /// </summary>
        private async void InitIteractionMode(List<IMapShape> mapShape)
        {
            var shapes = mapShape.SelectMany(MapShapeHelper.GetShapes).ToList();
            if (!shapes.Any())
            {
                CreateFirstShape();
            }

            var action = ShapeTypeToActionMenu((shapes.First()).ShapeType);
            _mapViewModel.MapInteractionMode = action switch
            {
                WktEditorAction.EditorModePoly => MapInteractionMode.Poly,
                WktEditorAction.EditorModeMultiPoly => MapInteractionMode.MultiPoly,
                _ => MapInteractionMode.None,
            };
            await this.MenuActionExecute<WktEditorAction>(action, false, true);
        }

        /// <summary>
        /// When the input already had WKT, this only ends position placing with true and returns
        /// without the callback; otherwise it builds one point at the current map extent's centre
        /// and ends editing with it.
        /// </summary>
        public void ValidatePoint()
        {
            if (_input == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(_input.Wkt))
            {
                EndPlaceNewPositionsInvoke(true);
                return;
            }

            var pointShape = new UnitPoint(_mapViewModel.MapExtent.CenterX, _mapViewModel.MapExtent.CenterY);
            var output = GetWktEditionOutput(new List<IShape>() { pointShape });

            EndEditing(output);
        }

        /// <summary>
        /// Only map elements flagged IsEditing are collected and flattened into shapes for the
        /// output WKT.
        /// </summary>
        public void ValidateGeometries()
        {
            if (_input == null)
            {
                return;
            }

            var shapes = _mapViewModel.MapElements.Where(s => s.IsEditing).SelectMany(MapShapeHelper.GetShapes).ToList();

            var output = GetWktEditionOutput(shapes);

            EndEditing(output);
        }

        /// <summary>
        /// The output copies the input with Wkt null; GetWktEditionOutput is not used, so neither
        /// validity nor _discardChanges affects this result.
        /// </summary>
        private void DeleteGeometries()
        {
            if (_input == null)
            {
                return;
            }

            var output = new WktEditionOutput(_input)
            {
                Wkt = null,
            };

            EndEditing(output);
        }

        /// <summary>
        /// EndEdit handlers run before the callback receives the output; _input.Callback is called
        /// without a null check.
        /// </summary>
        private void EndEditing(WktEditionOutput output)
        {
            EndEdit?.Invoke(this, EventArgs.Empty);
            _input.Callback.Invoke(output);
        }

        /// <summary>
        /// With positions drawn on a new shape, Quit only clears that drawing; otherwise it behaves
        /// like Quit on a base state, passing ChangeTrackerGuard before validating.
        /// </summary>
        public async void CancelCreatingShape()
        {
            if (IsCreatingNewShape && DrawingPositions.Count > 0)
            {
                ClearDrawingShape?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                if (await ChangeTrackerGuard(WktEditorAction.Quit.ToString()))
                {
                    ValidateGeometries();
                }
            }
        }

        /// <summary>
        /// Does nothing in read-only mode or when the mode is unchanged; otherwise it switches the
        /// mode, asks the view to clear the edited shapes and starts a new first shape.
        /// </summary>
        private void UpdateMapInteractionMode(MapInteractionMode interactionMode)
        {
            if (IsReadOnly || interactionMode == _mapViewModel.MapInteractionMode)
            {
                return;
            }

            _mapViewModel.MapInteractionMode = interactionMode;

            ClearEditionShapes?.Invoke(this, EventArgs.Empty);
            CreateFirstShape();
        }

        /// <summary>
        /// Returns false without a dialog when deletion is not allowed; otherwise the confirmation
        /// dialog's answer decides.
        /// </summary>
        private Task<bool> DeletingShapeGuard(string menuAction)
        {
            if (!CanDeleteGeometries)
            {
                return Task.FromResult(false);
            }

            return DialogHelper.DisplayAlert(ResStrings.WktEditorDeletingShape_Ttl, ResStrings.WktEditorDeletingShape_Msg, ResStrings.Ok_Btn, ResStrings.Cancel_Btn);
        }

        /// <summary>
        /// Refuses switching to the mode already active; allows it with no prompt before Init has
        /// finished or when no map element is being edited; otherwise asks for confirmation.
        /// </summary>
        private Task<bool> ChangingInteractionModeGuard(string menuAction)
        {
            if (menuAction == InteractionModeToActionMenu(_mapViewModel.MapInteractionMode).ToString())
            {
                return Task.FromResult(false);
            }
            if (!_isLoaded || !_mapViewModel.MapElements.Any(s => s.IsEditing))
            {
                return Task.FromResult(true);
            }

            return DialogHelper.DisplayAlert(ResStrings.WktEditorChangingMode_Ttl, ResStrings.WktEditorChangingMode_Msg, ResStrings.Ok_Btn, ResStrings.Cancel_Btn);
        }

        /// <summary>
        /// Returns true at once when nothing changed. With CanSaveOnCancelPopup, Discard sets
        /// _discardChanges and proceeds, Save proceeds without it, and Cancel or any other choice
        /// blocks; otherwise a yes/no alert is shown, and yes both proceeds and marks the changes
        /// as discarded.
        /// </summary>
        private async Task<bool> ChangeTrackerGuard(string menuAction)
        {
            if (!HasChanges)
            {
                return true;
            }

            if (_input.CanSaveOnCancelPopup)
            {
                string choice = await DialogHelper.DisplayActionSheet(_input.ChangeTrackerPopupTtl, ResStrings.Cancel_Btn, null,
                    ResStrings.DiscardChanges, ResStrings.Save_Btn);
                if (choice == ResStrings.DiscardChanges) { _discardChanges = true; return true; }
                if (choice == ResStrings.Save_Btn) { return true; }
                return false;
            }
            else
            {
                var result = await DialogHelper.DisplayAlert(_input.ChangeTrackerPopupTtl, null, ResStrings.Yes, ResStrings.No);
                if (result) { _discardChanges = true; }
                return result;
            }
        }

        /// <summary>
        /// Reacts only in None mode, where selecting a shape moves to PositionSelected.
        /// </summary>
        public async void OnSelectedMapShapeChanged(IMapShape mapShape)
        {
            if (_mapViewModel.MapInteractionMode != MapInteractionMode.None)
            {
                return;
            }

            await this.MenuActionExecute(WktEditorAction.PositionSelected, false, false);
        }

        /// <summary>
        /// A non-negative pin index selects a position; a negative one executes the action for the
        /// current interaction mode, for example EditorModePoly when the map is in Poly mode.
        /// </summary>
        public async void OnSelectedPositionChanged(int pinIndex)
        {
            if (pinIndex >= 0)
            {
                await this.MenuActionExecute(WktEditorAction.PositionSelected, false, false);
            }
            else
            {
                var action = InteractionModeToActionMenu(_mapViewModel.MapInteractionMode);
                await this.MenuActionExecute(action, false, false);
            }
        }

        public async void OnSegmentSelected()
        {
            await this.MenuActionExecute(WktEditorAction.SegmentSelected, false, false);
        }

        public void OnEditionShapesCleared()
        {
            CreateFirstShape();
        }

        /// <summary>
        /// The base MapElements list is replaced first, so the validity check reads the updated
        /// shapes.
        /// </summary>
        public void OnMapElementsUpdated(List<IMapShape> mapShapes)
        {
            MapElements = mapShapes;
            UpdateHasChanges(mapShapes);
            UpdateIsEditionShapeValid();
        }

        /// <summary>
        /// The input WKT is parsed and written back through WktConverter before the comparison, so
        /// both strings come from the same serializer rather than the raw input text being compared
        /// with generated text.
        /// </summary>
        public void UpdateHasChanges(List<IMapShape> mapShapes)
        {
            var shapes = mapShapes
                .Where(s => s.IsEditing)
                .SelectMany(MapShapeHelper.GetShapes)
                .ToList<IShape>();

            HasChanges = WktConverter.GetWkt(WktConverter.GetShapes(_input.Wkt)) != WktConverter.GetWkt(shapes);
        }

        /// <summary>
        /// A map click executes the current mode's action, as when a selection is cleared.
        /// </summary>
        public async void OnMapClicked()
        {
            await this.MenuActionExecute(InteractionModeToActionMenu(_mapViewModel.MapInteractionMode), false, true);
        }

        private async void MenuActionCommandExecuted(WktEditorAction action)
        {
            await this.MenuActionExecute(action, false, false);
        }

        /// <summary>
        /// Starts from the input; when the shapes are not valid it forces DiscardChanges to true
        /// and returns without setting WKT, whatever _discardChanges holds.
        /// </summary>
        private WktEditionOutput GetWktEditionOutput(List<IShape> shapes)
        {
            var output = new WktEditionOutput(_input);

            output.DiscardChanges = _discardChanges;

            if (!IsEditionShapeValid)
            {
                output.DiscardChanges = true;
                return output;
            }
            output.Wkt = WktConverter.GetWkt(shapes);

            return output;
        }

        /// <summary>
        /// Enters the current mode's base state first, then runs CreateShape from it; the awaits
        /// keep these two steps in that order.
        /// </summary>
        private async void CreateFirstShape()
        {
            var action = InteractionModeToActionMenu(_mapViewModel.MapInteractionMode);
            await this.MenuActionExecute(action, true, true);
            await this.MenuActionExecute(WktEditorAction.CreateShape, false, false);
        }

        /// <summary>
        /// Point editing has no mode of its own: any mode other than Poly or MultiPoly maps to
        /// EditorModeNone, which leads to the Point state.
        /// </summary>
        private WktEditorAction InteractionModeToActionMenu(MapInteractionMode interactionMode)
        {
            return interactionMode switch
            {
                MapInteractionMode.Poly => WktEditorAction.EditorModePoly,
                MapInteractionMode.MultiPoly => WktEditorAction.EditorModeMultiPoly,
                _ => WktEditorAction.EditorModeNone,
            };
        }

        /// <summary>
        /// Any shape type other than Polygon or MultiPolygon maps to EditorModeNone, so the editor
        /// opens in point mode.
        /// </summary>
        private WktEditorAction ShapeTypeToActionMenu(MapShapeType shapeType)
        {
            return shapeType switch
            {
                MapShapeType.Polygon => WktEditorAction.EditorModePoly,
                MapShapeType.MultiPolygon => WktEditorAction.EditorModeMultiPoly,
                _ => WktEditorAction.EditorModeNone,
            };
        }
        #endregion
    }
}
