/*
 * Backs a single form or subform page. It loads one SelvedexObjectModel into Source through
 * FormDataManager, works out read-only, delete and add-children rights from the object's
 * permissions or its form definition, and keeps the radial menu commands in step with those
 * rights. Edits made on the page flow back into Source and are persisted with
 * FormDataManager.Update; these include map geometry, Bezugspunkt placements, photos and other
 * media. Sync, report sending, deletion and workflow transitions run behind confirmation dialogs
 * and a busy HUD. Map-placement and form-data-changed messages arrive through MessageHelper
 * handlers registered in the constructor and dropped in Dispose, which also clears Source, so
 * InitViewModel must run before anything that reads Source.
 */
using LanraVel.Client.Common.Domain;
using LanraVel.Client.Common.Domain.Formula;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Domain.Manager.Data;
using LanraVel.Client.Common.Domain.Manager.FormDefinition;
using LanraVel.Client.Common.Domain.Manager.Files;
using LanraVel.Client.Common.Models.Map.WktEdition;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Services;
using LanraVel.Client.Common.Services.Interfaces;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.FormDefinition;
using LanraVel.Common.Model.FormDefinition.Bericht;
using LanraVel.Common.Model.FormDefinition.List;
using LanraVel.Common.Model.Workflow;
using LanraVel.Common.WebApi;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Unit.Client.Common.Map;
using Unit.Common.Model.Map;
using Unit.Common.Model.Map.Shapes;
using Unit.Common.Tools.Map;
using Unit.Common.Tools.Map.Coordinates;
using Xamarin.Forms;
using Xamarin.Essentials;
using Unit.Common.Enum;
using System.IO;
using System.Globalization;
using LanraVel.Client.Common.Tools.Messages;
using static LanraVel.Client.Common.Tools.Messages.Message;
using LanraVel.Client.Common.Tools.Helpers;
using Unit.Common.Tools;

namespace LanraVel.Client.Common.ViewModels.Form
{
    public class FormViewModel : BaseViewModel
    {
        /// <summary>
        /// Resolves the per-form, per-field media directories and new file names; every media path
        /// built in this class goes through it.
        /// </summary>
        protected readonly IFileAccessService _fileAccessService;
        protected readonly IDeviceService _deviceService;
        /// <summary>
        /// Serves the non-static list sources used by LoadDynamicListItemsAsync, each queried with
        /// Source's latitude and longitude.
        /// </summary>
        protected readonly IDynamicListService _dynamicListService;
        private readonly IImageService _imageService;

        private string _formTitle;
        public string FormTitle
        {
            get => _formTitle;
            set => Set(ref _formTitle, value);
        }

        /// <summary>
        /// Null until InitViewModel completes and again after Dispose, so code that awaits and then
        /// reads Source again has to re-check it, as Refresh and Save do.
        /// </summary>
        public SelvedexObjectModel Source { get; protected set; }

        private bool _isReadOnly;
        public bool IsReadOnly
        {
            get => _isReadOnly;
            // IsEnabled is computed from IsReadOnly and has no backing field, so the setter raises
            // it explicitly to refresh bindings on it.
            private set
            {
                Set(ref _isReadOnly, value);
                RaisePropertyChanged(nameof(IsEnabled));
            }
        }

        public bool IsEnabled => !IsReadOnly;

        private bool _isDeleteAllowed;
        public bool IsDeleteAllowed
        {
            get => _isDeleteAllowed;
            private set => Set(ref _isDeleteAllowed, value);
        }

        private bool _isDeleteChildrenAllowed;
        public bool IsDeleteChildrenAllowed
        {
            get => _isDeleteChildrenAllowed;
            private set => Set(ref _isDeleteChildrenAllowed, value);
        }

        private bool _isAddChildrenAllowed;
        public bool IsAddChildrenAllowed
        {
            get => _isAddChildrenAllowed;
            private set => Set(ref _isAddChildrenAllowed, value);
        }

        public bool HasDisappeared { get; set; }
        /// <summary>
        /// When true, Save does nothing and AddPhoto neither queues the new photo for upload nor
        /// updates Source; the other persisting paths in this class don't read it.
        /// </summary>
        public bool LockSave { get; set; }

        /// <summary>
        /// Set to true at the start of each sync and back to false only when the sync completes
        /// without error. SendReportCommandExecuted reads it after awaiting
        /// SyncCommandExecuted(false) to learn whether the upload failed, since that call returns
        /// nothing.
        /// </summary>
        private bool _lastSyncFailed;

        private bool _isRadialMenuOpen;
        public bool IsRadialMenuOpen
        {
            get => _isRadialMenuOpen;
            set => Set(ref _isRadialMenuOpen, value);
        }

        public Command DisplayOnMapCommand { get; private set; }
        public Command NavigateToCommand { get; private set; }
        public Command SyncObservationCommand { get; private set; }
        public Command SendReportCommand { get; private set; }
        public Command DeleteObservationCommand { get; private set; }
        public Command HistoryCommand { get; private set; }
        /// <summary>
        /// Raised by HistoryCommand with the currently loaded Source as argument; the subscriber
        /// decides what to show.
        /// </summary>
        public event EventHandler<SelvedexObjectModel> OnHistoryCommandExecuted;

        /// <summary>
        /// Refresh only adds or removes the send-report, delete and sync commands here, and their
        /// order follows the order in which they became visible.
        /// </summary>
        public ObservableCollection<Command> RadialMenuCommands = new ObservableCollection<Command>();

        public FormViewModel(IFileAccessService fileAccessService,
            IDeviceService deviceService,
            IDynamicListService dynamicListService,
            IImageService imageService)
        {
            _fileAccessService = fileAccessService;
            _deviceService = deviceService;
            _dynamicListService = dynamicListService;
            _imageService = imageService;

            DisplayOnMapCommand = new Command(DisplayOnMapExecuted);
            NavigateToCommand = new Command(NavigateToExecuted);
            SyncObservationCommand = new Command(SyncCommandExecuted);
            SendReportCommand = new Command(SendReportCommandExecuted);
            DeleteObservationCommand = new Command(DeleteObservationCommandExecuted);
            // The lambda reads Source when the command runs, not when it is built, so it always
            // passes the object loaded at that moment.
            HistoryCommand = new Command(() => OnHistoryCommandExecuted?.Invoke(this, Source));
            WorkflowGoToStatusCommand = new Command<WorkflowStatusModel>(OnWorkflowGoToStatusCommandExecuted);

            // Both handlers are registered with this instance as recipient; Dispose calls
            // MessageHelper.Unregister(this) to end them.
            MessageHelper.MapMessageHelper.RegisterEndPlaceObject(this, OnBezugspunktPlacementValidated);
            MessageHelper.FormDataMessageHelper.RegisterFormDataChanged(this, OnSelvedexObjectChanged);
        }

        /// <summary>
        /// Loads the object with the second argument true. For a geolocated form whose object has
        /// no coordinates yet, it runs UpdatePosition with all-null arguments, which clears the
        /// shapes, sets latitude and longitude to 0 and saves the object if it has a coordinate
        /// field.
        /// </summary>
        public async Task InitViewModel(Guid objectId)
        {
            // Initialize the (form | subform) object as the ViewModel Source
            Source = await FormDataManager.Instance.GetSelvedexObject(objectId, true);

            // When the load returns null, the null-conditional also sends control into this
            // branch, but the inner FormDefinition check then skips the reset.
            if (Source?.GetCoordinates() == null)
            {
                // Reset the Geolocation (topmost parent in a form hierarchy)
                if (Source?.FormDefinition != null && Source.FormDefinition.IsGeolocated)
                {
                    await UpdatePosition(null, null, null, null);
                }
            }
        }

        /// <summary>
        /// Loads the parent with both flags false and disposes it as soon as its summary is taken.
        /// Returns null for a top-level object or when the parent can't be loaded.
        /// </summary>
        public async Task<SelvedexObjectSummary> GetParentSummary()
        {
            if (Source.ParentId == null)
                return null;

            using SelvedexObjectModel parent = await FormDataManager.Instance.GetSelvedexObject(Source.ParentId.Value, false, false);
            return parent?.AsSelvedexObjectSummary();
        }

        public async Task Refresh()
        {
            if (Source == null)
                return;

            // Explicit user permissions take precedence over the form definition. With Unset,
            // read-only follows FormDefinition.IsReadOnly; otherwise it follows a missing Update
            // flag. In both cases an object at a workflow end status is read-only. Add and delete
            // children fall back to !IsReadOnly when permissions are Unset.
            IsReadOnly = Source.UserPermissions == UserPermission.Unset
                ? Source.FormDefinition.IsReadOnly || await FormDefinitionCacheManager.Instance.IsWorkflowEndStatus(Source.WorkflowStatusId, Source.FormDefinitionId)
                : !Source.UserPermissions.HasFlag(UserPermission.Update) || await FormDefinitionCacheManager.Instance.IsWorkflowEndStatus(Source.WorkflowStatusId, Source.FormDefinitionId);
            // The page may have been closed (Source released) while the workflow status was read.
            if (Source == null)
                return;

            IsDeleteAllowed = Source.UserPermissions != UserPermission.Unset ? Source.UserPermissions.HasFlag(UserPermission.Delete) : Source.FormDefinition.IsDeleteAllowed;
            IsAddChildrenAllowed = Source.UserPermissions == UserPermission.Unset ? !IsReadOnly : Source.UserPermissions.HasFlag(UserPermission.AddChildren);
            IsDeleteChildrenAllowed = Source.UserPermissions == UserPermission.Unset ? !IsReadOnly : Source.UserPermissions.HasFlag(UserPermission.DeleteChildren);
            // Examples: Number "12", Name "Bridge", FormName "Survey" gives "12 - Bridge"; Number
            // "12" with a blank Name gives "12 - Survey"; an empty Number gives "Survey".
            FormTitle = string.IsNullOrEmpty(Source.Number) ? Source.FormName : Source.Number + " - " + (string.IsNullOrWhiteSpace(Source.Name) ? Source.FormName : Source.Name);

            // A report is available when the first report config has at least one variant, either
            // on this form or, failing that, on any nested object. Each nested object is disposed
            // right after it is checked.
            bool hasReportConfig = Source.FormDefinition.ReportConfig.FirstOrDefault()?.Variants.FirstOrDefault() != null;
            if (!hasReportConfig)
            {
                var nestedForms = await FormDataManager.Instance.GetNestedObjects(Source, false);
                foreach (var nestedForm in nestedForms)
                {
                    using (nestedForm)
                    {
                        hasReportConfig |= nestedForm.FormDefinition.ReportConfig.FirstOrDefault()?.Variants.FirstOrDefault() != null;
                    }
                }
            }

            // These run after the rights above are assigned because they read IsDeleteAllowed and
            // IsReadOnly.
            CheckRadialMenuFor(SendReportCommand, hasReportConfig);
            CheckRadialMenuFor(DeleteObservationCommand, IsDeleteAllowed);
            CheckRadialMenuFor(SyncObservationCommand, !IsReadOnly);
        }

        /// <summary>
        /// Keeps a command in RadialMenuCommands at most once. It adds the command when it is
        /// visible and absent, removes it when hidden and present, and otherwise leaves it alone,
        /// so repeated Refresh calls never duplicate entries.
        /// </summary>
        private void CheckRadialMenuFor(Command command, bool isVisible)
        {
            if (isVisible && RadialMenuCommands.All(c => c != command))
            {
                RadialMenuCommands.Add(command);
            }
            else if (!isVisible && RadialMenuCommands.Any(c => c == command))
            {
                RadialMenuCommands.Remove(command);
            }
        }

        /// <summary>
        /// After the user confirms, selects this object on the map, or its parent when this object
        /// has no geolocation; if neither is geolocated, nothing happens. The extent is built from
        /// the object's shape coordinates and widened with ApplyPercentOffset(5) before the map
        /// view model receives it.
        /// </summary>
        private void DisplayOnMapExecuted()
        {
            MessageHelper.NotificationMessageHelper.Send(new NotificationMessage(
                ResStrings.ConfirmShowOnMapAction_Msg,
                ResStrings.Coordinates_Lbl,
                ResStrings.Yes,
                ResStrings.No,
                async userConfirm =>
                {
                    if (userConfirm)
                    {
                        var objectSummary = Source.AsSelvedexObjectSummary();
                        if (!objectSummary.IsGeolocated)
                        {
                            objectSummary = await GetParentSummary();

                            if (objectSummary == null || !objectSummary.IsGeolocated)
                                return;
                        }

                        var extent = objectSummary.GetShapeCoordinatesList().ToMapExtent();
                        extent.ApplyPercentOffset(5);

                        // Selection and extent are set on the shared MapViewModel before
                        // navigating, so the map page already has them when it appears.
                        CrossViewModelLocator.Instance.MapViewModel.SelectedObject = objectSummary;
                        CrossViewModelLocator.Instance.MapViewModel.MapExtent = extent;

                        await NavigationManager.GoToAsync("///" + NavigationPages.MapPage);
                    }
                }));
        }

        /// <summary>
        /// After the user confirms, hands the latitude and longitude of the object, or of its
        /// parent, to the platform map app. On platforms other than iOS and Android, nothing is
        /// launched.
        /// </summary>
        private void NavigateToExecuted()
        {
            MessageHelper.NotificationMessageHelper.Send(new NotificationMessage(
                ResStrings.ConfirmNavigateToAction_Msg,
                ResStrings.Coordinates_Lbl,
                ResStrings.Yes,
                ResStrings.No,
                async userConfirm =>
                {
                    if (userConfirm)
                    {
                        var objectSummary = Source.AsSelvedexObjectSummary();

                        if (!objectSummary.IsGeolocated)
                        {
                            objectSummary = await GetParentSummary();

                            if (objectSummary == null || !objectSummary.IsGeolocated)
                                return;
                        }

                        // The numbers are formatted with the current culture, so commas are
                        // replaced to get decimal points: 46,5 and 7,25 become "46.5,7.25", which
                        // UrlEncode turns into "46.5%2C7.25" inside the query.
                        var coordinates = objectSummary.Latitude.ToString().Replace(",", ".") + "," + objectSummary.Longitude.ToString().Replace(",", ".");
                        switch (Device.RuntimePlatform)
                        {
                            case Device.iOS:
                                await Launcher.OpenAsync(new Uri("http://maps.apple.com/?q=" + WebUtility.UrlEncode(coordinates)));
                                break;
                            case Device.Android:
                                await Launcher.OpenAsync(new Uri("geo:0,0?q=" + WebUtility.UrlEncode(coordinates)));
                                break;
                        }
                    }
                }));
        }

        /// <summary>
        /// Builds the WKT map editor input for one field. The default extent comes from Source's
        /// own shapes unless Source sits at the origin; then the parent's shapes are used, and with
        /// no parent the extent is null. The editor is read-only when either the field definition
        /// or the whole form is, and its result returns through OnMapWktEditionValidated.
        /// </summary>
        public async Task<WktEditionInput> GetMapWktParams(SelvedexObjectFieldModel field)
        {
            if (field == null)
                return null;

            MapExtent extent;

            if (!Source.GetCoordinates().IsOrigin)
            {
                extent = Source.GetShapeCoordinatesList().ToMapExtent();
            }
            else
            {
                var parent = await GetParentSummary();
                extent = parent?.GetShapeCoordinatesList().ToMapExtent();
            }
            return new WktEditionInput
            {
                ObjectId = field.Id,
                DefaultMapExtent = extent,
                Wkt = field.ValueWkt,
                IsReadOnly = field.FormFieldDefinition.IsReadOnly || IsReadOnly,
                ChangeTrackerPopupTtl = ResStrings.WktEditorCancel_Discard_Ttl,
                Callback = OnMapWktEditionValidated
            };
        }

        /// <summary>
        /// Writes the edited WKT into the matching standard field and raises HasValue so dependent
        /// bindings re-evaluate. Outputs that were discarded, are read-only or name no field are
        /// ignored. Nothing is saved here.
        /// </summary>
        private Task OnMapWktEditionValidated(WktEditionOutput output)
        {
            if (!output.ObjectId.HasValue || output.DiscardChanges || output.IsReadOnly)
                return Task.CompletedTask;

            var field = Source.GetStandardField(output.ObjectId.Value);
            if (field == null)
                return Task.CompletedTask;

            field.ValueWkt = output.Wkt;
            field.NotifyPropertyChanged(nameof(field.HasValue));

            return Task.CompletedTask;
        }

        /// <summary>
        /// Starts map placement for a Bezugspunkt. The initial position is the point's own
        /// coordinates, or its owning object's coordinates when it has none. The result comes back
        /// through OnBezugspunktPlacementValidated, matched on Source.Id and BezugspunktId.
        /// </summary>
        public void PlaceBezugspunkt(BezugspunktModel bp)
        {
            MessageHelper.MapMessageHelper.SendStartPlaceObject(new PlaceMapObjectMessage
            {
                InfoTitle = string.Format(ResStrings.Bezugspunkt_Lbl, bp.Field?.FormFieldDefinition?.GetName(CodeLanguage)),
                InfoMessage = ResStrings.BezugspunktPlacementHint_Lbl,
                ObjectId = Source.Id,
                BezugspunktId = bp.Id,
                Position = bp.GetCoordinates() ?? bp.Field.SelvedexObject.GetCoordinates(),
                Type = Models.Common.PlacementType.Bezugspunkt
            });
        }

        /// <summary>
        /// Receives every end-placement message, so it keeps only those addressed to this Source
        /// that carry a BezugspunktId, then finds the field owning that point. A delete request
        /// goes through a confirmation dialog; otherwise the new position is applied. As async
        /// void, it has no caller that awaits it.
        /// </summary>
        private async void OnBezugspunktPlacementValidated(PlaceMapObjectMessage msg)
        {
            if (msg?.ObjectId == null || msg.ObjectId != Source.Id || msg.BezugspunktId == null)
                return;

            var field = Source.Fields.FirstOrDefault(o => o.Bezugspunkt?.Id == msg.BezugspunktId);
            if (field != null)
            {
                if (msg.DeletePosition)
                    DeleteBezugspunkt(field.Bezugspunkt);
                else
                    await SetBezugspunktPosition(field.Bezugspunkt, msg.Position);
            }
        }

        /// <summary>
        /// An empty WKT means the position was removed: if the editor named a coordinate field,
        /// DeletePosition asks for confirmation. Otherwise the WKT is reduced to its centre point
        /// plus an optional polyline and polygon, and UpdatePosition stores all three.
        /// </summary>
        public async Task OnObjectPlacementValidated(WktEditionOutput output)
        {
            if (output.DiscardChanges)
                return;

            #region DeletePosition

            if (string.IsNullOrEmpty(output.Wkt))
            {
                if (output.ObjectFieldServerId.HasValue)
                    DeletePosition(output.ObjectFieldServerId.Value);
                return;
            }

            #endregion

            var centerPosition = WktHelper.FindWktCenter(output.Wkt);
            var polyline = WktConverter.GetPolyline(output.Wkt);
            var polygon = WktConverter.GetPolygon(output.Wkt);

            await UpdatePosition(output.ObjectFieldServerId, centerPosition, polyline, polygon);
        }

        /// <summary>
        /// Refreshes only when the changed-ids list includes this page's object. Messages for other
        /// objects, and messages that arrive after Dispose, are ignored.
        /// </summary>
        private async void OnSelvedexObjectChanged(List<Guid> selvedexIds)
        {
            if (selvedexIds == null || Source == null) return;
            if (!selvedexIds.Contains(Source.Id)) return;

            await Refresh();
        }

        public async Task OnDeleteSelvedexObject(DeleteSelvedexObjectMessage deleteMessage)
        {
            // The id compared is the owning object when a child is being detached from a field,
            // and otherwise the object being deleted, so only the view model showing that object
            // acts.
            var formId = deleteMessage.DetachFromField?.SelvedexObjectId ?? deleteMessage.ObjectToDeleteId;
            if (Source == null || Source.Id != formId)
                return;

            using (await HudHelper.Instance.GetBusyHud())
            {
                // A non-null RunSafeNet result ends the method here, so the field and the callback
                // are left untouched when the deletion fails.
                if (await RunSafeNet(async () =>
                    await FormDataManager.Instance.DeleteObjectById(deleteMessage.ObjectToDeleteId)) != null)
                    return;
            }

            // The deleted child leaves the field it was listed in.
            deleteMessage.DetachFromField?.MarkAsDeleted(deleteMessage.DetachFromField.Values.FirstOrDefault(v => v.ValueChildId == deleteMessage.ObjectToDeleteId));
            // The value passed on is the first one whose ValueChildId equals the deleted id, or
            // null when none matches.
            deleteMessage.Callback?.Invoke();
        }

        /// <summary>
        /// Stores the picked X/Y and the axis from GetGeolocatedAxisId. The position is converted
        /// from WGS84 to LV95 and sent to IInfKubaRbbsApi only when the remote side is reachable
        /// and an axis was found; the reply fills the Bezugspunkt id, number, U/V/W values and
        /// distance. Otherwise only the raw coordinates are kept.
        /// </summary>
        private async Task SetBezugspunktPosition(BezugspunktModel bezugspunkt, UnitPoint position)
        {
            bezugspunkt.CoordinateX = position.X;
            bezugspunkt.CoordinateY = position.Y;
            bezugspunkt.AxisId = bezugspunkt.GetGeolocatedAxisId();

            if (CrossViewModelLocator.Instance.ApplicationViewModel.IsRemoteReachable)
            {
                if (bezugspunkt.AxisId != null)
                {
                    await RunSafeNet(async () =>
                    {
                        // UnitPoint takes longitude first; after conversion, its Longitude and
                        // Latitude hold the LV95 easting and northing passed to the API.
                        var posConvrt = new UnitPoint(position.Longitude, position.Latitude).ConvertCoordinates(Epsg.WGS84, Epsg.LV95);
                        LinearPoint result = await ApiService.GetFor<IInfKubaRbbsApi>().TransformXyToLinearPointAsync(posConvrt.Longitude, posConvrt.Latitude, bezugspunkt.AxisId.Value);

                        if (result != null)
                        {
                            bezugspunkt.ExternId = result.RefPoint.Id;
                            bezugspunkt.Nummer = result.RefPoint.Name;
                            bezugspunkt.MeterU = result.U;
                            bezugspunkt.MeterV = result.V;
                            bezugspunkt.MeterW = result.W;
                            // Distanz is the reference point's AbsoluteCalibratedU plus U; for
                            // example, 1200.5 and 35.2 give 1235.7.
                            bezugspunkt.Distanz = (decimal)result.RefPoint.AbsoluteCalibratedU + result.U;
                        }
                        else
                        {
                            MessageHelper.NotificationMessageHelper.Send(new NotificationMessage(ResStrings.NoBpFound_Msg,
                                ResStrings.NoBpFound_Ttl, ResStrings.Ok_Btn));
                        }
                    });
                }
            }

            // These notifications run whether or not the remote lookup happened, so the field's
            // display updates in every case.
            bezugspunkt.NotifyPropertyChanged(nameof(SetBezugspunktPosition));
            bezugspunkt.Field.NotifyPropertyChanged(nameof(bezugspunkt.Field.Bezugspunkt));
        }

        /// <summary>
        /// Clears the point only after the user confirms, then notifies the point and its field;
        /// nothing is saved here.
        /// </summary>
        private void DeleteBezugspunkt(BezugspunktModel bezugspunkt)
        {
            MessageHelper.NotificationMessageHelper.Send(new NotificationMessage(
                ResStrings.ConfirmDeleteBp_Msg,
                ResStrings.ConfirmDelete_Ttl,
                ResStrings.Ok_Btn,
                ResStrings.Cancel_Btn,
                async userConfirm =>
                {
                    if (userConfirm)
                    {
                        bezugspunkt.Clear();
                        bezugspunkt.NotifyPropertyChanged(nameof(DeleteBezugspunkt));
                        bezugspunkt.Field.NotifyPropertyChanged(nameof(bezugspunkt.Field.Bezugspunkt));
                    }
                }));
        }

        /// <summary>
        /// Replaces Source's shapes with the given polyline and polygon (either may be null), picks
        /// the coordinate field, stores the point and saves. Given a field id, that exact field is
        /// used; without one, the first Coordinate-type field is used, with a notice when several
        /// exist. If no coordinate field is found, the shapes are still replaced in memory but
        /// nothing is saved.
        /// </summary>
        private async Task UpdatePosition(Guid? positionFieldServerId, UnitPoint newPosition, UnitPolyline polyline, UnitPolygon polygon)
        {
            Source.Polygons.Clear();
            Source.Polylines.Clear();

            if (polyline != null)
                Source.Polylines.Add(polyline);
            if (polygon != null)
                Source.Polygons.Add(polygon);

            SelvedexObjectFieldModel coordinateField = null;
            if (positionFieldServerId != null)
            {
                coordinateField = Source.Fields.FirstOrDefault(o => o.Id == positionFieldServerId);
            }
            else
            {
                var coordinatesFields = Source.Fields.Where(o => o.FormFieldDefinition.FieldType == FormFieldType.Coordinate).ToList();
                if (coordinatesFields.Any())
                {
                    coordinateField = coordinatesFields.First();

                    if (coordinatesFields.Count > 1)
                        MessageHelper.NotificationMessageHelper.Send(new NotificationMessage(
                            $"More than one Field of type 'Coordinate' found in '{Source.FormDefinition.GetName(CodeLanguage)}'",
                            "Selvedex",
                            ResStrings.Ok_Btn));
                }
            }
            if (coordinateField != null)
            {
                // A null point stores latitude and longitude 0.
                Source.Latitude = newPosition?.Latitude ?? 0;
                Source.Longitude = newPosition?.Longitude ?? 0;

                // A coordinate field with a formula computes its value through FormulaManager;
                // otherwise the point is written as a WGS84 string.
                if (coordinateField.FormFieldDefinition.HasFormula())
                {
                    await FormulaManager.Instance.EvaluateField(coordinateField);
                }
                else
                {
                    coordinateField.ValueStr = MapCoordinatesHelper.CoordinatesToString(newPosition, Epsg.WGS84, false);
                }

                // These two fields are found by their RpgColumnKey, and their formulas are
                // evaluated after latitude and longitude are set, so they see the new position.
                coordinateField = Source.Fields.FirstOrDefault(o => o.FormFieldDefinition.RpgColumnKey == "OBS_G_LgCoordX");
                if (coordinateField != null)
                {
                    await FormulaManager.Instance.EvaluateField(coordinateField);
                }
                coordinateField = Source.Fields.FirstOrDefault(o => o.FormFieldDefinition.RpgColumnKey == "OBS_G_LgCoordY");
                if (coordinateField != null)
                {
                    await FormulaManager.Instance.EvaluateField(coordinateField);
                }

                Source.HasChanged = true;

                // Only this object is saved here; waitSyncCompletion is false.
                await FormDataManager.Instance.Update(Source, waitSyncCompletion: false);
            }
        }

        /// <summary>
        /// Queries the axes near Source. Its WGS84 position is converted to LV95 metres and a
        /// square reaching 50 either side is sent as the bounding box; a point at E 2600000, N
        /// 1200000 gives 2599950 to 2600050 by 1199950 to 1200050. Returns null when Source is null
        /// or no result was assigned.
        /// </summary>
        public async Task<ObservableCollection<Axis>> GetGeolocatedAxisAsync()
        {
            ObservableCollection<Axis> result = null;
            if (Source != null)
            {
                var position = new UnitPoint(Source.Longitude, Source.Latitude).ConvertCoordinates(Epsg.WGS84, Epsg.LV95);
                var bbox = new BoundingBox
                {
                    MinX = position.Longitude - 50,
                    MinY = position.Latitude - 50,
                    MaxX = position.Longitude + 50,
                    MaxY = position.Latitude + 50
                };
                await RunSafeNet(async () =>
                    result = await ApiService.GetFor<IInfKubaRbbsApi>().GetAllAxisInBoundingBox(
                        bbox.MinX, bbox.MinY, bbox.MaxX, bbox.MaxY), true, false);
            }
            return result;
        }

        /// <summary>
        /// After the user confirms, passes an empty UnitPoint with no shapes to UpdatePosition,
        /// which also clears the polylines and polygons.
        /// </summary>
        private void DeletePosition(Guid positionFieldServerId)
        {
            MessageHelper.NotificationMessageHelper.Send(new NotificationMessage(
                ResStrings.ConfirmRemoveCoordinates_Msg,
                ResStrings.ConfirmDelete_Ttl,
                ResStrings.Ok_Btn,
                ResStrings.Cancel_Btn,
                async userConfirm =>
                {
                    if (userConfirm)
                    {
                        await UpdatePosition(positionFieldServerId, new UnitPoint(), null, null);
                    }
                }));
        }

        /// <summary>
        /// After the user confirms, deletes the page's own object through OnDeleteSelvedexObject;
        /// no field is detached and no callback runs.
        /// </summary>
        private void DeleteObservationCommandExecuted(object obj)
        {
            MessageHelper.NotificationMessageHelper.Send(new NotificationMessage(
                ResStrings.DeleteObservation_Msg,
                ResStrings.ConfirmDelete_Ttl,
                ResStrings.Ok_Btn,
                ResStrings.Cancel_Btn,
                async isConfirmed =>
                {
                    if (!isConfirmed)
                        return;

                    await OnDeleteSelvedexObject(new DeleteSelvedexObjectMessage
                    {
                        ObjectToDeleteId = Source.Id
                    });
                }));
        }

        /// <summary>
        /// Command entry point, an async void wrapper that shows the success toast.
        /// </summary>
        public async void SyncCommandExecuted(object obj)
        {
            await SyncCommandExecuted(true);
        }

        /// <summary>
        /// Saves Source and then each nested object from GetNestedIds, all under one busy HUD.
        /// HasChanged is forced true on Source even when nothing was edited. If RunSafeNet reports
        /// a failure, the method returns with _lastSyncFailed still true, no toast and the menu
        /// left open.
        /// </summary>
        private async Task SyncCommandExecuted(bool toastSuccessful)
        {
            _lastSyncFailed = true;
            using (await HudHelper.Instance.GetBusyHud())
            {
                if (await RunSafeNet(async () =>
                {
                    Source.HasChanged = true;
                    await FormDataManager.Instance.Update(Source);

                    var nestedIds = Source.GetNestedIds();
                    foreach (var nestedId in nestedIds)
                    {
                        // Each nested object is loaded, updated without waiting for sync and
                        // disposed at the end of its iteration; objects that fail to load are
                        // skipped.
                        using var nestedForm = await FormDataManager.Instance.GetSelvedexObject(nestedId, false, false);
                        if (nestedForm != null)
                        {
                            await FormDataManager.Instance.Update(nestedForm, waitSyncCompletion: false);
                        }
                    }
                }) != null)
                    return;
            }

            _lastSyncFailed = false;
            if (toastSuccessful)
                await HudHelper.Instance.ShowSuccess(ResStrings.DataSyncSuccessful_Toast);

            IsRadialMenuOpen = false;
        }

        /// <summary>
        /// Sends the report after up to two confirmations. If an upload for Source is still queued
        /// or running, the user is warned and may stop. A previously mailed object is then asked
        /// again, showing the last mailing date in local time.
        /// </summary>
        public async void SendReportCommandExecuted(object obj)
        {
            if (UploadTask.Instance.IsQueuedOrProcessing(Source))
            {
                if (!await DialogHelper.DisplayAlert(
                    ResStrings.Warning,
                    ResStrings.SendObservationIncomplete_Msg,
                    ResStrings.Yes,
                    ResStrings.No))
                    return;
            }
            else
            {
                // For an object already mailed, this first confirmation is skipped because the
                // re-send dialog below asks instead.
                var shouldContinue = Source.LastMailingDate != null;
                shouldContinue = shouldContinue || await DialogHelper.DisplayAlert(
                    ResStrings.SendObservation_Ttl,
                    ResStrings.SendObservation_Msg,
                    ResStrings.Ok_Btn,
                    ResStrings.Cancel_Btn);

                if (!shouldContinue)
                    return;
            }
            if (Source.LastMailingDate != null)
            {
                var shouldContinue = await DialogHelper.DisplayAlert(
                    ResStrings.SendObservation_Ttl,
                    string.Format(ResStrings.SendObservationAgain_Msg, Source.LastMailingDate.Value.LocalDateTime.ToString(CultureInfo.CurrentCulture)),
                    ResStrings.Ok_Btn,
                    ResStrings.Cancel_Btn);

                if (!shouldContinue)
                    return;
            }

            var reportSent = false;
            using (await HudHelper.Instance.GetBusyHud())
            {
                await RunSafeNet(async () =>
                {
                    // Necessary to upload all data
                    Source.LastMailingDate = DateTimeOffset.Now;
                    // The sync runs without its own toast, and _lastSyncFailed carries its
                    // outcome.
                    await SyncCommandExecuted(false);
                    if (_lastSyncFailed)
                        return;

                    // The report targets Source unless Source's form has no report variant. In
                    // that case, the first nested object whose form has one becomes the root and
                    // its id is sent instead.
                    var rootId = Source.Id;
                    var reportTemplate = Source.FormDefinition.ReportConfig.FirstOrDefault()?.Variants.FirstOrDefault();
                    if (reportTemplate == null)
                    {
                        var nestedIds = Source.GetNestedIds();
                        foreach (var nestedId in nestedIds)
                        {
                            using var nestedForm = await FormDataManager.Instance.GetSelvedexObject(nestedId, false, false);
                            if (nestedForm != null)
                            {
                                reportTemplate = nestedForm.FormDefinition.ReportConfig.FirstOrDefault()?.Variants.FirstOrDefault();
                                if (reportTemplate != null)
                                {
                                    rootId = nestedId;
                                    break;
                                }
                            }
                        }
                    }
                    if (reportTemplate == null)
                    {
                        await DialogHelper.DisplayAlert("No report", "No report configured for this form. Please contact Contoso Support", ResStrings.Ok_Btn);
                        return;
                    }

                    await ApiService.GetFor<IReportingApi>().GenerateReport(rootId, reportTemplate.Id, CodeLanguage);
                    // Reached only after GenerateReport returns; every earlier return inside the
                    // lambda leaves reportSent false.
                    reportSent = true;
                });
            }

            // The success toast is shown only when the report was generated.
            if (!reportSent)
                return;
            await HudHelper.Instance.ShowSuccess(ResStrings.ObservationSentMsg);

            IsRadialMenuOpen = false;
        }

        /// <summary>
        /// Picks the loader by the list's source type, passing Source's latitude and longitude; the
        /// Customized loader also receives formId. A WassernetzUri list must have a SourceUrl or an
        /// exception naming the list is thrown. Any other source type yields an empty list.
        /// </summary>
        public async Task<List<ListItemModel>> LoadDynamicListItemsAsync(ListModel listModel, Guid formId)
        {
            List<ListItemModel> result = new List<ListItemModel>();

            switch (listModel.SourceType)
            {
                case ListSourceType.WassernetzUri:
                    if (string.IsNullOrEmpty(listModel.SourceUrl))
                    {
                        throw new Exception($"SourceUrl cannot be empty for a list of type WassernetzUri.\n\n" +
                                            $"List: {listModel.Name} / Id: {listModel.Id}");
                    }
                    return await _dynamicListService.LoadWaessernetzAsync(listModel.SourceUrl, Source.Latitude, Source.Longitude);
                case ListSourceType.Customized:
                    return await _dynamicListService.LoadExternalListItemAsync(listModel.Id, Source.Latitude, Source.Longitude, formId);
                case ListSourceType.Wfs:
                    return await _dynamicListService.LoadWfsListItemAsync(listModel.Id, Source.Latitude, Source.Longitude);

                default:
                    return result;
            }
        }

        /// <summary>
        /// Persists Source without waiting for sync, then marks it unchanged. Skipped when LockSave
        /// is set or the page is disposed; the null-conditional covers Dispose running during the
        /// await.
        /// </summary>
        public async Task Save()
        {
            if (LockSave || Source == null) return;

            await FormDataManager.Instance.Update(Source, waitSyncCompletion: false);
            Source?.MarkAsUnchanged();
        }

        /// <summary>
        /// Returns false on a read-only form and true when there are no nested ids. With nested ids
        /// but no nested object loaded, it is true only for objects outside a campaign; otherwise
        /// it is true when at least one nested object grants Update.
        /// </summary>
        public async Task<bool> GetWizardIsEnabled(string wizardCode)
        {
            if (IsReadOnly)
                return false;

            if (Source.GetNestedIds().Count == 0)
                return true;

            var nestedObjects = await FormDataManager.Instance.GetNestedObjects(Source, false);

            if (nestedObjects.Count == 0)
                return Source.CampaignId == null;

            bool result = false;
            foreach (var nestedObject in nestedObjects)
            {
                using (nestedObject)
                {
                    result |= nestedObject.UserPermissions.HasFlag(UserPermission.Update);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns one "FieldName: error" line for each field with an error message, using the
        /// current language for the name; the list is empty when there are none.
        /// </summary>
        public List<string> GetErrorMessages()
        {
            return Source.Fields.Where(f => !string.IsNullOrEmpty(f.ErrorMessage)).Select(f => f.FormFieldDefinition.GetName(CodeLanguage) + ": " + f.ErrorMessage).ToList();
        }

        /// <summary>
        /// Stops every message handler registered for this instance and releases Source; later
        /// Refresh and Save calls then see null and return.
        /// </summary>
        public void Dispose()
        {
            MessageHelper.Unregister(this);
            Source = null;
        }

        /// <summary>
        /// Deletes one media value: marks it deleted on its field, removes its file and saves
        /// Source. The file name is read before the value is marked deleted and is used afterwards
        /// to remove the file.
        /// </summary>
        public async Task DeleteMediaItemAsync(ListItemValueModel mediaItem)
        {
            using (await HudHelper.Instance.GetBusyHud())
            {
                var fileName = mediaItem.ValueStr;

                mediaItem.Field.MarkAsDeleted(mediaItem, true);

                var formField = mediaItem.FormFieldDefinition;

                // For a default-photo field, the mini_ files directly in the media directory are
                // removed (GetFiles doesn't search subfolders), and CheckDefaultPhoto rebuilds one
                // from the photo now sorted first.
                if (mediaItem.FormFieldDefinition.FieldType == FormFieldType.Photo && mediaItem.FormFieldDefinition.IsDefaultPhoto)
                {
                    var miniatures = Directory.GetFiles(_fileAccessService.GetMediaDirectoryPath(mediaItem.FormFieldDefinition.FormDefinitionId, mediaItem.FormFieldDefinition.Id), "mini_*");
                    foreach (var miniature in miniatures)
                    {
                        File.Delete(miniature);
                    }

                    CheckDefaultPhoto(mediaItem.Field);
                }

                MessageHelper.FormDataMessageHelper.SendMediaChanged(Source.Id, Guid.Empty);

                _fileAccessService.DeleteMediaFileAsync(formField.FormDefinitionId, formField.Id, fileName);

                await RunSafeNet(async () => await FormDataManager.Instance.Update(Source, waitSyncCompletion: false), true, false);
            }
        }

        /// <summary>
        /// Resolves the thumbnail path for a media value and falls back to the full file.
        /// </summary>
        public string GetMiniatureFilePath(ListItemValueModel mediaItem)
        {
            return GetMiniatureFilePath(mediaItem.FormFieldDefinition.FormDefinitionId, mediaItem.FormFieldDefinition.Id, mediaItem.ValueStr);
        }

        /// <summary>
        /// Looks for "mini_" plus the file name in the field's miniature subfolder; when that file
        /// doesn't exist, the full media path is returned, so callers always get a path. Example:
        /// photo.jpg gives the media directory's miniature/mini_photo.jpg, otherwise the media
        /// directory's photo.jpg.
        /// </summary>
        public string GetMiniatureFilePath(Guid formDefinitionId, Guid formFieldDefinitionId, string filename)
        {
            string miniatureFilePath = Path.Combine(_fileAccessService.GetMediaDirectoryPath(formDefinitionId, formFieldDefinitionId), "miniature", "mini_" + filename);

            if (File.Exists(miniatureFilePath))
            {
                return miniatureFilePath;
            }

            return GetMediaFilePath(formDefinitionId, formFieldDefinitionId, filename);
        }

        /// <summary>
        /// Joins the field's media directory with the value's stored file name.
        /// </summary>
        public string GetMediaItemFilePath(ListItemValueModel mediaItem)
        {
            return Path.Combine(_fileAccessService.GetMediaDirectoryPath(mediaItem.FormFieldDefinition.FormDefinitionId, mediaItem.FormFieldDefinition.Id), mediaItem.ValueStr);
        }

        public string GetMediaFilePath(Guid formId, Guid formFieldId, string filename)
        {
            return Path.Combine(_fileAccessService.GetMediaDirectoryPath(formId, formFieldId), filename);
        }
        /// <summary>
        /// Like GetMediaFilePath, but for files stored against the form definition rather than one
        /// field.
        /// </summary>
        public string GetMediaFilePathFormDefinition(Guid formId, string filename)
        {
            return Path.Combine(_fileAccessService.GetMediaDirectoryPathFormDefinition(formId), filename);
        }

        /// <summary>
        /// Writes an in-memory stream to a new media file for a field whose media type is known,
        /// adds a value for it and announces the change. Errors, including an unsupported type, are
        /// left to RunSafe, and Source is not saved here.
        /// </summary>
        public async Task SaveMedia(SelvedexObjectFieldModel source, MemoryStream inputStream)
        {
            if (source == null || inputStream == null)
                return;

            await RunSafe(async () =>
           {
               var mediaType = source.GetMediaFileType();

               if (mediaType == MediaFileType.Unknown)
               {
                   throw new NotSupportedException(
                       $"AddMediaAsync is only supported for MediaFileType. Not supported for ServerFormFieldId: {source.FormFieldDefinitionId}");
               }

               string mediaFileName = _fileAccessService.GetNewFileName(mediaType, true);
               Stream outputStream = _fileAccessService.CreateMediaFileStreamAsync(source.FormFieldDefinition.FormDefinitionId, source.FormFieldDefinition.Id, mediaFileName);

               using (outputStream)
               {
                   // ToArray copies the whole buffer regardless of the stream's current position.
                   var imageBytes = inputStream.ToArray();
                   await outputStream.WriteAsync(imageBytes, 0, imageBytes.Length);

                   var newValue = ListItemValueModel.NewMediaItemValue(mediaFileName);
                   source.AddNewValue(newValue);

                   MessageHelper.FormDataMessageHelper.SendMediaChanged(source.SelvedexObjectId, newValue.Id);
               }
           });
        }

        public async Task PickPhotoAsync(SelvedexObjectFieldModel source)
        {
            await AddPhoto(source, true);
        }

        public async Task TakePhotoAsync(SelvedexObjectFieldModel source, bool isHighQuality)
        {
            await AddPhoto(source, false, isHighQuality);
        }

        /// <summary>
        /// Shared path for gallery picks and camera captures. The photo gets a new file name in the
        /// field's media directory, which is created first. Cancelling the picker or the camera
        /// returns without adding a value.
        /// </summary>
        private async Task AddPhoto(SelvedexObjectFieldModel source, bool fromGallery = false, bool isHighQuality = false)
        {
            await RunSafe(async () =>
            {
                var formField = source.FormFieldDefinition;

                if (formField.FieldType != FormFieldType.Photo)
                {
                    throw new NotSupportedException($"Add photo is only supported for FormFieldType.Photo");
                }

                string photoFilename = _fileAccessService.GetNewFileName(MediaFileType.Photo, true);
                string photoDirectory = _fileAccessService.GetMediaDirectoryPath(formField.FormDefinitionId, formField.Id);
                string photoPath = Path.Combine(photoDirectory, photoFilename);
                string miniaturePhotoFolder = Path.Combine(photoDirectory, "miniature");
                Directory.CreateDirectory(photoDirectory);
                if (fromGallery)
                {
                    FileResult photo = await MediaPicker.PickPhotoAsync(
                        new MediaPickerOptions { Title = "Selvedex" });

                    if (photo == null)
                        return;

                    using (Stream photoStream = await photo.OpenReadAsync())
                    using (FileStream targetStream = File.OpenWrite(photoPath))
                    {
                        await photoStream.CopyToAsync(targetStream);
                    }
                }
                else
                {
                    FileResult capturedPhoto = await _imageService.CapturePhotoAsync(photoPath);

                    if (capturedPhoto == null)
                        return;
                }
                // The miniature is made before the timestamp is drawn, so thumbnails carry no
                // stamp. The stamp is applied only to camera photos and only when the device
                // setting asks for it.
                ImageHelper.SaveAsMiniature(photoPath, Path.Combine(miniaturePhotoFolder, "mini_" + photoFilename));

                if (UserManager.Instance.MyDevice.AddDatetimeStampToPhoto && !fromGallery)
                {
                    ImageHelper.AddTimestampToPhoto(photoPath);
                }
                // With the album setting on, every added photo, picked or captured, is also copied
                // to the gallery.
                if (UserManager.Instance.MyDevice.SavePhotoToAlbum)
                {
                    await _imageService.CopyPhotoToGalleryAsync(photoPath, "Selvedex", photoFilename);
                }
                ListItemValueModel photoItem = ListItemValueModel.NewMediaItemValue(photoFilename);

                if (isHighQuality)
                {
                    photoItem.IsMediaHighQuality = true;
                }
                source.AddNewValue(photoItem);
                if (photoItem.FormFieldDefinition.IsDefaultPhoto)
                {
                    CheckDefaultPhoto(source);
                }

                MessageHelper.FormDataMessageHelper.SendMediaChanged(source.SelvedexObjectId, photoItem.Id);

                // With LockSave set, the photo stays local: it is not queued and Source is not
                // updated.
                if (!LockSave)
                {
                    await UploadTask.Instance.AddToQueue(photoItem, source.SelvedexObjectId);

                    await FormDataManager.Instance.Update(Source, waitSyncCompletion: false);
                }

            }, notifyOnError: false);
        }

        /// <summary>
        /// Replaces the file behind an existing photo value. The value is marked not uploaded,
        /// change dates are stamped on the value and its field, and the stream is written under a
        /// new name that keeps the old extension. Then the default photo and a new miniature are
        /// regenerated, the value is queued for upload and Source is saved.
        /// </summary>
        public async Task ReplacePhoto(ListItemValueModel liValue, Stream photoStream)
        {
            //update timestamps: item not uploaded yet
            liValue.IsMediaUploaded = false;
            liValue.ChangeDateOffset = DateTimeOffset.Now.TruncateMicroseconds();
            liValue.Field.ChangeDateOffset = DateTimeOffset.Now.TruncateMicroseconds();
            Source.HasChanged = true;

            string oldFilePath = GetMediaItemFilePath(liValue);

            //new filename
            string photoFileName = _fileAccessService.GetNewFileName(MediaFileType.Photo, false) + Path.GetExtension(oldFilePath);
            string photoFileDirectory = _fileAccessService.GetMediaDirectoryPath(liValue.FormFieldDefinition.FormDefinitionId, liValue.FormFieldDefinition.Id);
            string photoFilePath = Path.Combine(photoFileDirectory, photoFileName);

            // The new file is written completely before ValueStr changes and the old file is
            // deleted, so the old file is removed only once its replacement exists.
            using (FileStream targetStream = File.Create(photoFilePath))
            {
                await photoStream.CopyToAsync(targetStream);
                targetStream.Close();
            }
            //update filename in ListItem
            liValue.ValueStr = photoFileName;
            File.Delete(oldFilePath);

            if (liValue.FormFieldDefinition.IsDefaultPhoto)
            {
                CheckDefaultPhoto(liValue.Field);
            }

            //create new miniature
            ImageHelper.SaveAsMiniature(photoFilePath, Path.Combine(photoFileDirectory, "miniature", "mini_" + photoFileName));

            MessageHelper.FormDataMessageHelper.SendMediaChanged(Source.Id, liValue.Id);

            await UploadTask.Instance.AddToQueue(liValue, Source.Id);
            await FormDataManager.Instance.Update(Source, waitSyncCompletion: false);
        }

        /// <summary>
        /// For a default-photo field, writes a mini_ copy next to the value sorted first. With no
        /// value or a missing file, it returns without sending any message. A failed miniature is
        /// reported to AppCenterManager and doesn't stop the default-photo-changed message, which
        /// is also sent for fields that aren't default-photo.
        /// </summary>
        private void CheckDefaultPhoto(SelvedexObjectFieldModel field)
        {
            if (field.FormFieldDefinition.IsDefaultPhoto)
            {
                // Sorted by Order, then by creation date: among values with Order 0, 1 and 1, the
                // Order 0 value wins; between the two Order 1 values, the earlier-created one
                // would.
                var miniatureFieldValue = field.Values
                    .OrderBy(f => f.Order)
                    .ThenBy(f => f.CreateDateOffset)
                    .FirstOrDefault();

                if (miniatureFieldValue == null)
                {
                    return;
                }

                string miniatureFileName = miniatureFieldValue.ValueStr;
                string miniatureMiniName = "mini_" + miniatureFileName;

                string miniatureSrc = _fileAccessService.GetMediaDirectoryPath(field.FormFieldDefinition.FormDefinitionId, field.FormFieldDefinition.Id);

                if (!File.Exists(Path.Combine(miniatureSrc, miniatureFileName)))
                {
                    return;
                }

                try
                {
                    ImageHelper.SaveAsMiniature(Path.Combine(miniatureSrc, miniatureFileName), Path.Combine(miniatureSrc, miniatureMiniName));
                }
                catch (Exception ex)
                {
                    var additional = $"CheckDefaultPhoto: SaveAsMiniature failed for formDataId {Source.Id} with: {ex}";
                    AppCenterManager.Instance.Report(ex, additional, nameof(CheckDefaultPhoto));
                }
            }

            MessageHelper.FormDataMessageHelper.SendDefaultPhotoChanged(Source.Id);
        }

        #region Workflow

        public Command<WorkflowStatusModel> WorkflowGoToStatusCommand { get; private set; }

        /// <summary>
        /// Moves Source to a workflow status after checks configured on the form's Workflow field.
        /// The checks and dialogs run under one busy HUD and the status update under a second. Form
        /// definitions and summaries span the whole hierarchy from the root, narrowed to Source's
        /// campaign when it has one.
        /// </summary>
        private async void OnWorkflowGoToStatusCommandExecuted(WorkflowStatusModel status)
        {
            using (await HudHelper.Instance.GetBusyHud())
            {
                var formDefinitions = FormDefinitionCacheManager.Instance.GetByRootId(Source.FormDefinition.RootId, null);
                var summaries = await FormDataManager.Instance.GetFullHierarchySummaries(Source.RootId);
                if (Source.CampaignId.HasValue)
                {
                    summaries = summaries.Where(s => s.CampaignId == Source.CampaignId).ToList();
                }

                // The form definition must contain a Workflow-type field; First throws if it
                // doesn't.
                var extraParam = Source.FormDefinition.Fields.First(f => f.FieldType == FormFieldType.Workflow).ExtraParametersModel;

                bool isCheckActive = true;
                // The checks are on by default. With an activation field and value configured, the
                // form holding that field must exist in the hierarchy, otherwise a configuration
                // error ends the command. The first object of that form is loaded, and the checks
                // stay on when its field isn't found or one of its values matches the activation
                // list item.
                if (extraParam.WorkflowDataCheck_ActivationFieldId.HasValue && extraParam.WorkflowDataCheck_ActivationValue.HasValue)
                {
                    var activationFieldForm = formDefinitions.SingleOrDefault(f => f.Fields.Any(field => field.Id == extraParam.WorkflowDataCheck_ActivationFieldId.Value));
                    if (activationFieldForm == null)
                    {
                        await DialogHelper.DisplayAlert("Error in configuration",
                            string.Format("WorkflowWarningCountEmpty_ActivationFieldId {0} not found in forms hierarchy", extraParam.WorkflowDataCheck_ActivationFieldId.Value),
                            ResStrings.Ok_Btn);
                        return;
                    }

                    var activationSummary = summaries.FirstOrDefault(i => i.FormDefinitionId == activationFieldForm.Id);
                    SelvedexObjectFieldModel activationField = null;
                    if (activationSummary != null)
                    {
                        var activationObject = await FormDataManager.Instance.GetSelvedexObject(activationSummary.Id, false, false);
                        activationField = activationObject?.Fields.SingleOrDefault(f => f.FormFieldDefinitionId == extraParam.WorkflowDataCheck_ActivationFieldId.Value);
                    }

                    isCheckActive = activationField == null || activationField.Values.Any(v => v.ValueListItemId == extraParam.WorkflowDataCheck_ActivationValue.Value);
                }

                // A configured required field must have a value on Source itself. The error uses
                // the configured title and message, or the default resources, with the field's
                // name inserted.
                if (isCheckActive && extraParam.WorkflowRequiredFieldId.HasValue
                    && Source.Fields.FirstOrDefault(f => f.FormFieldDefinitionId == extraParam.WorkflowRequiredFieldId.Value && f.HasValue) == null)
                {
                    var requiredField = Source.FormDefinition.Fields.SingleOrDefault(f => f.Id == extraParam.WorkflowRequiredFieldId.Value);
                    await DialogHelper.DisplayAlert(extraParam.WorkflowErrorTitle ?? ResStrings.WorkflowStepRequiredFailed_Ttl,
                        string.Format(extraParam.WorkflowErrorMessage ?? ResStrings.WorkflowStepRequiredFailed_Msg, requiredField.GetName(CodeLanguage)),
                        ResStrings.Ok_Btn);
                    return;
                }

                bool hasEmptySubforms = false;
                // Counts the objects of the form holding the configured subform field whose field
                // is missing or empty. For example, three such objects with one empty give
                // emptyCount 1 and a Yes/Cancel warning with that count; answering Yes skips the
                // generic confirmation below.
                if (isCheckActive && extraParam.WorkflowWarningCountEmpty_SubformFieldId.HasValue)
                {
                    int emptyCount = 0;

                    var checkFieldForm = formDefinitions.SingleOrDefault(f => f.Fields.Any(field => field.Id == extraParam.WorkflowWarningCountEmpty_SubformFieldId.Value));
                    if (checkFieldForm == null)
                    {
                        await DialogHelper.DisplayAlert("Error in configuration",
                            string.Format("WorkflowWarningCountEmpty_SubformFieldId {0} not found in forms hierarchy", extraParam.WorkflowWarningCountEmpty_SubformFieldId.Value),
                            ResStrings.Ok_Btn);
                        return;
                    }

                    foreach (var summary in summaries.Where(s => s.FormDefinitionId == checkFieldForm.Id))
                    {
                        var subform = await FormDataManager.Instance.GetSelvedexObject(summary.Id, false, false);
                        var checkField = subform?.Fields.SingleOrDefault(f => f.FormFieldDefinitionId == extraParam.WorkflowWarningCountEmpty_SubformFieldId.Value);
                        if (checkField == null || !checkField.HasValue)
                        {
                            emptyCount++;
                        }
                    }

                    if (emptyCount > 0 && !await DialogHelper.DisplayAlert(
                        extraParam.WorkflowWarningCountEmpty_Title ?? ResStrings.WorkflowWarningCountEmpty_Ttl,
                        string.Format(extraParam.WorkflowWarningCountEmpty_Message ?? ResStrings.WorkflowWarningCountEmpty_Msg, emptyCount),
                        ResStrings.Yes,
                        ResStrings.Cancel_Btn))
                        return;

                    hasEmptySubforms = emptyCount > 0;
                }

                // Unless the user has already accepted an empty-subform warning, they confirm the
                // target status by its name in the current language.
                var validationMessage = string.Format(ResStrings.WorkflowStepValidation_Msg, status.StatusName.GetText(CodeLanguage));
                if (!hasEmptySubforms && !await DialogHelper.DisplayAlert(
                    ResStrings.WorkflowStepValidation_Ttl,
                    validationMessage,
                    ResStrings.Yes,
                    ResStrings.No))
                    return;
            }

            using (await HudHelper.Instance.GetBusyHud())
            {
                // A non-null RunSafeNet result skips the success toast.
                if (await RunSafeNet(async () =>
                {
                    await FormDataManager.Instance.UpdateWorkflowStatus(Source, status);
                }) != null)
                    return;

                await HudHelper.Instance.ShowSuccess(ResStrings.OperationSuccessfull_Toast);
            }
        }

        /// <summary>
        /// Passes straight through to FormDataManager for the campaign's authorized root items.
        /// </summary>
        public async Task<List<SelvedexObjectSummary>> GetAuthorizedCampaignRootItems(Guid campaignId)
        {
            return await FormDataManager.Instance.GetAuthorizedCampaignRootItems(campaignId);
        }

        #endregion
    }
}
