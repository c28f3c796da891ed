/*
 * Backs the placement map, where the user places a point or draws a line or an area for an object
 * being created. A start-placement message is stored, the extent comes from its position or from
 * the main map, the mode starts as point placement and the placement page is pushed.
 * Drawing-position changes and mode restarts update undo visibility, whether validation is
 * allowed, and the instruction text. Validation writes the centre and the drawn line and area into
 * the stored message, sends it as the end-placement message and navigates back. Cancel navigates
 * back without sending anything.
 */
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Repositories.Interfaces;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Tools.Messages;
using static LanraVel.Client.Common.Tools.Messages.Message;
using static LanraVel.Client.Common.Tools.Messages.MessageHelper;
using System;
using System.Collections.Generic;
using Unit.Common.Model.Map.Shapes;
using Unit.Common.Tools.Map;
using Xamarin.Essentials;
using Xamarin.Forms;
using Unit.Client.Common.Map;
using Unit.Client.Common.Map.Control;

namespace LanraVel.Client.Common.ViewModels.Map.Placement
{
    public class MapPlacementViewModel : MapBaseViewModel
    {
        private string _userInstructions;
        private bool _isUndoCommandVisible;
        private bool _isValidateCommandEnabled;
        private bool _allowPinOnly;
        /// <summary>
        /// The message that started the current placement; it is filled in and sent back on
        /// validation, and cleared on cancel or after validation.
        /// </summary>
        private PlaceMapObjectMessage _placingMapObjectMessage;

        public string UserInstructions
        {
            get => _userInstructions;
            set => Set(ref _userInstructions, value);
        }
        public string CancelCommandTxt => "\uf349 " + ResStrings.Cancel_Btn;
        public bool IsUndoCommandVisible
        {
            get => _isUndoCommandVisible;
            set => Set(ref _isUndoCommandVisible, value);
        }
        public bool IsValidateCommandEnabled
        {
            get => _isValidateCommandEnabled;
            set => Set(ref _isValidateCommandEnabled, value);
        }
        public bool AllowPinOnly
        {
            get => _allowPinOnly;
            set => Set(ref _allowPinOnly, value);
        }

        public Command CancelCommand { get; }
        public Command UndoCommand { get; }
        public Command RestartPlaceObjectCommand { get; }
        public Command ValidatePlacementCommand { get; }

        public MapPlacementViewModel(ISelvedexObjectSummaryRepository selvedexObjectSummaryRepo) : base(selvedexObjectSummaryRepo)
        {
            MapMessageHelper.RegisterStartPlaceObject(this, OnStartPlaceObject);
            MapMessageHelper.RegisterDrawingPositionsChanged(this, OnDrawingPositionsChanged);

            CancelCommand = new Command(OnCancelExecuted);
            UndoCommand = new Command(OnUndoCommandExecuted);
            RestartPlaceObjectCommand = new Command<MapInteractionMode>(OnRestartPlaceObjectExecuted);
            ValidatePlacementCommand = new Command(OnValidatePlacementCommand);
        }

        /// <summary>
        /// Drawing-position changes are handled only while this is true; nothing in this class sets
        /// it.
        /// </summary>
        public bool IsViewActive { get; set; }

        /// <summary>
        /// Does not call base.LoadViewModel, unlike MapViewModel.
        /// </summary>
        public override void LoadViewModel(){
            // MapInteractionMode is set before navigation to placement map
        }

        private void OnUndoCommandExecuted(object obj)
        {
            MapMessageHelper.SendUndoLastDrawingChange();
        }

        private void OnRestartPlaceObjectExecuted(MapInteractionMode mapInteracMode)
        {
            // Restarting drops every drawn position, switches to the requested mode and tells the
            // map to reset its shape, then recomputes the buttons and instructions for the empty
            // drawing.
            DrawingPositions.Clear();
            MapInteractionMode = mapInteracMode;
            MapMessageHelper.SendResetDrawingShape();
            UpdateCanExecuteCommands();
        }

        private async void OnStartPlaceObject(PlaceMapObjectMessage msg)
        {
            // Uses the message's position when present, otherwise the main map's current extent.
            MapExtent = msg.Position?.ToMapExtent() ?? CrossViewModelLocator.Instance.MapViewModel.MapExtent;
            _placingMapObjectMessage = msg;
            MapInteractionMode = MapInteractionMode.PlacingPoint;
            // Pin-only placement is allowed only when the message carries a BezugspunktId.
            AllowPinOnly = msg.BezugspunktId != null;

            await NavigationManager.PushPlacementMapAsync();

            // UpdateCanExecuteCommands runs right after this and sets the instruction text for
            // point mode.
            UserInstructions = msg.InfoMessage;
            UpdateCanExecuteCommands();
        }

        private void OnDrawingPositionsChanged(List<UnitPoint> obj)
        {
            if (!IsViewActive)
                return;

            // In point mode position changes are ignored, because its validate state does not
            // depend on them.
            if (!(MapInteractionMode == MapInteractionMode.DescribingLine ||
                  MapInteractionMode == MapInteractionMode.DescribingArea))
                return;

            UpdateCanExecuteCommands();
        }

        private void UpdateCanExecuteCommands()
        {
            // For example, in area mode with two positions undo is visible but validate stays
            // disabled until a third point is placed; a line needs two points, and point mode can
            // always be validated.
            IsUndoCommandVisible = DrawingPositions.Count > 0;

            IsValidateCommandEnabled = (MapInteractionMode == MapInteractionMode.PlacingPoint)
                || (MapInteractionMode == MapInteractionMode.DescribingLine && DrawingPositions.Count > 1)
                || (MapInteractionMode == MapInteractionMode.DescribingArea && DrawingPositions.Count > 2);

            // The instruction text follows the mode and the number of drawn points: point mode has
            // its own text, then there are texts for none, one and more points.
            if (MapInteractionMode == MapInteractionMode.PlacingPoint)
                UserInstructions = ResStrings.CreationWizard_PlaceObject_Lbl;
            else if (DrawingPositions.Count == 0)
                UserInstructions = ResStrings.Wizard_TapToPlaceFirstPoint_Lbl;
            else if (DrawingPositions.Count == 1)
                UserInstructions = ResStrings.Wizard_TapToPlaceSecondPoint_Lbl;
            else
                UserInstructions = ResStrings.Wizard_TapToPlaceFurtherPoints_Lbl;
        }

        private async void OnCancelExecuted(object obj)
        {
            _placingMapObjectMessage = null;
            await NavigationManager.NavigateBack();
        }

        private async void OnValidatePlacementCommand(object obj)
        {
            // Point mode uses the map centre; the drawing modes use the centre of the drawn
            // positions.
            var position = MapInteractionMode == MapInteractionMode.PlacingPoint ?
                GetCenterCoordinates() : GetDrawingCenterCoordinates();

            // When there is no pending message because it was already cancelled or validated,
            // nothing is sent.
            if (_placingMapObjectMessage == null)
                return;

            _placingMapObjectMessage.Position = position;
            // Line and area are both set whatever the mode.
            _placingMapObjectMessage.Polyline = GetDrawingPolyline();
            _placingMapObjectMessage.Polygon = GetDrawingPolygon();

            MapMessageHelper.SendEndPlaceObject(_placingMapObjectMessage);

            await NavigationManager.NavigateBack();
            _placingMapObjectMessage = null;
        }
    }
}
