/*
 * Holds the state of the main map screen: its extent, the selected object and the loaded map
 * objects, kept in step with messages from the rest of the app. It also hosts the creation,
 * edition and measure tools. On load it reads the extent and native layer from the current device
 * once, falling back to a fixed extent when the device has no stored envelope. When the view
 * disappears or the app sleeps it writes them back and saves. Deletion, default-photo and
 * data-change messages refresh SelectedObject and the loaded summaries from the summary
 * repository. Closing a tool raises its view-model event with null and runs
 * CloseAllWizardsCommand, and the CloseAllWizardsExecuted handler resets drawing state.
 */
using LanraVel.Client.Common.Domain;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Domain.Manager.Data;
using LanraVel.Client.Common.Repositories.Interfaces;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Client.Common.Tools.Messages;
using static LanraVel.Client.Common.Tools.Messages.MessageHelper;
using static LanraVel.Client.Common.Tools.Messages.Message;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Model.FormData;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unit.Common.Framework;
using Unit.Common.Model.Map;
using Unit.Common.Model.Map.Shapes;
using Unit.Common.Tools.Map;
using Unit.Common.Tools.Map.Coordinates;
using Xamarin.Essentials;
using Xamarin.Forms;
using MapElement = Unit.Common.Model.Map.Shapes.IShape;
using Unit.Client.Common.Map.Control;
using LanraVel.Client.Common.Models.Map.WktEdition;

namespace LanraVel.Client.Common.ViewModels.Map
{
    public class MapViewModel : MapBaseViewModel
    {
        private bool _popupOpened;
        private bool _isWktCreationActive;
        private bool _isWktEditionActive;
        private bool _isWktMeasureActive;

        public bool PopupOpened
        {
            get => _popupOpened;
            set => Set(ref _popupOpened, value);
        }

        public bool IsWktCreationActive 
        {
            get => _isWktCreationActive;
            set => Set(ref _isWktCreationActive, value);
        }

        public bool IsWktEditionActive
        {
            get => _isWktEditionActive;
            set => Set(ref _isWktEditionActive, value);
        }

        public bool IsWktMeasureActive 
        {
            get => _isWktMeasureActive;
            set => Set(ref _isWktMeasureActive, value);
        }

        /// <summary>
        /// True when any of the three WKT tool flags is set; nothing in this class sets them.
        /// </summary>
        public bool IsWktMenuActive() =>
            IsWktCreationActive || IsWktEditionActive || IsWktMeasureActive;

        public Command OpenCreationWizard { get; set; }
        public Command OpenEditionWizard { get; set; }

        public Command OpenMeasureCommand { get; set; }

        public Command OpenSelectedObjectCommand { get; set; }
        public Command EditSelectedObjectCommand { get; set; }

        public MapViewModel(ISelvedexObjectSummaryRepository selvedexObjectSummaryRepo) : base(selvedexObjectSummaryRepo)
        {
            // App sleep is handled like leaving the view, so the extent and layer are also saved
            // when the app is sent to the background.
            ApplicationMessageHelper.RegisterApplicationSleep(this, async (o) => await ViewDisappearing());
            FormDataMessageHelper.RegisterSelvedexObjectDeleted(this, OnSelvedexObjectDeleted);
            FormDataMessageHelper.RegisterDefaultPhotoChanged(this, OnDefaultPhotoChanged);
            // When a placement ends, the nearby objects are cleared.
            MapMessageHelper.RegisterEndPlaceObject(this, (PlaceMapObjectMessage m) => ClearNearByObjects());
            FormDataMessageHelper.RegisterFormDataChanged(this, OnSelvedexObjectChanged);

            OpenCreationWizard = new Command(OnOpenCreationWizard);
            OpenMeasureCommand = new Command(OnOpenMeasureExecuted);
            OpenSelectedObjectCommand = new Command(OnOpenSelectedObjectExecuted);
            EditSelectedObjectCommand = new Command(EditSelectedObjectExecuted);

            // Drawing state is reset whenever any wizard closes, whichever tool closed it.
            CloseAllWizardsExecuted += (s, e) => OnCloseAllWizardsExecuted(e);
        }

        public override void LoadViewModel()
        {
            base.LoadViewModel();

            var device = UserManager.Instance.MyDevice;
            // Runs once: without a device there is nothing to restore, and after initialisation
            // the current extent is kept across reloads.
            if (device == null || IsInitialized)
                return;

            SelectedNativeMapType = device.SelectedNativeMapLayer;
            // The four envelope values are read with .Value, which relies on HasEnvelope meaning
            // all of them are present.
            MapExtent = device.HasEnvelope ?
                new MapExtent(device.EnvelopeMinX.Value, device.EnvelopeMinY.Value, device.EnvelopeMaxX.Value, device.EnvelopeMaxY.Value)
                : LanraVel.Common.Constants.Map.Switzerland;

            IsInitialized = true;
        }

        public async Task ViewDisappearing()
        {
            // Nothing is written or saved when no extent has ever been set.
            if (MapExtent != null)
            {
                MyDevice.EnvelopeMaxX = MapExtent.MaxX;
                MyDevice.EnvelopeMaxY = MapExtent.MinY;
                MyDevice.EnvelopeMinX = MapExtent.MinX;
                MyDevice.EnvelopeMinY = MapExtent.MaxY;
                MyDevice.SelectedNativeMapLayer = SelectedNativeMapType;

                await RunSafe(async () =>
                {
                    await UserManager.Instance.SaveUserAndDevice(nolock: false);
                });
            }

            // The selection is kept while PopupOpened is true; otherwise leaving the view clears
            // it.
            if (!PopupOpened)
                SelectedObject = null; 
        }

        private void OnOpenMeasureExecuted(object obj)
        {
            MapMessageHelper.SendMeasureBoxToggle(open: true);
            // The measure box message opens the box, and listeners receive a new measure view
            // model; CloseWktMeasure later raises null to remove it.
            WktMeasureVMChanged?.Invoke(this, new WktMeasureViewModel());
        }

        private void OnCloseAllWizardsExecuted(object obj)
        {
            DrawingPositions.Clear();
            MapInteractionMode = MapInteractionMode.Normal;
        }
        
        private void OnOpenCreationWizard(object obj)
        {
            MapMessageHelper.SendToggleCreationWizard(open: true);
        }

        private async void OnSelvedexObjectDeleted(Guid observationId)
        {
            // Deletions of objects that are not loaded on the map are ignored, so no reload
            // happens for them.
            if (SelvedexObjects.FirstOrDefault(o => o.Id == observationId) == null)
                return;

            ClearNearByObjects();
            await LoadNearbyMapObjects(true);
        }

        private async void OnDefaultPhotoChanged(Guid objectId)
        {
            //on rafraichit notre vue de l'objet
            var mapObj = SelvedexObjects.FirstOrDefault(i => i.Id == objectId);
            if (mapObj == null)
                return;

            // Only the miniature is copied onto the existing summary, so the list keeps the same
            // instance; the selected object is fetched again in full if it is the same object.
            var refreshedObs = await _selvedexObjectSummaryRepository.GetByIdAsync(objectId);
            mapObj.DefaultPhotoMiniature = refreshedObs.DefaultPhotoMiniature;

            if (SelectedObject != null && refreshedObs.Id == SelectedObject.Id)
                SelectedObject = await _selvedexObjectSummaryRepository.GetByIdAsync(SelectedObject.Id);
        }

        private void OnOpenSelectedObjectExecuted(object obj)
        {
            if (SelectedObject == null)
                return;

            FormDataMessageHelper.SendOpenSelvedexObject(SelectedObject.Id);
        }

        private async void OnSelvedexObjectChanged(List<Guid> selvedexObjects)
        {
            // The selection is refreshed and announced even when the object is not among
            // SelvedexObjects.
            if (SelectedObject != null && selvedexObjects.Any(o => o == SelectedObject.Id))
            {
                SelectedObject = await _selvedexObjectSummaryRepository.GetByIdAsync(SelectedObject.Id);
                MapMessageHelper.SendSelectedObjectUpdated(SelectedObject.Id);
            }

            // Loaded summaries whose ids are in the message are swapped for fresh ones. For
            // example, if the message holds ids A and B and only A is loaded, toRemove holds A,
            // one summary for A is fetched, and the event swaps the old A for the new one.
            var toRemove = SelvedexObjects.Where(o => selvedexObjects.Contains(o.Id)).ToList();
            if (toRemove.Count == 0)
                return;

            var updated = await _selvedexObjectSummaryRepository.GetAllByIdsAsync(toRemove.Select(o => o.Id).ToList());

            InvokeSelvedexObjectsChanged(new NotifyCollectionUpdatedEventArgs(updated, toRemove));
        }

        #region edition

        public event EventHandler<WktEditorViewModel> WktEditionVMChanged;

        /// <summary>
        /// Captured when editing starts, so the object being edited stays fixed even if
        /// SelectedObject changes while the editor is open.
        /// </summary>
        private SelvedexObjectSummary _editionSelectedObject { get; set; }

        private void EditSelectedObjectExecuted(object obj)
        {
            // Captured before the geolocation check, so a non-geolocated selection is still
            // recorded even though no editor opens.
            _editionSelectedObject = SelectedObject;
            if (!SelectedObject.IsGeolocated)
                return;

            MapMessageHelper.SendToggleEditionWizard(true);
            WktEditionVMChanged?.Invoke(this, new WktEditorViewModel());
        }

        /// <summary>
        /// Applies the edited shape to the stored object. The finally block closes the editor and
        /// the wizards on every exit, including a discard, an empty WKT or a failure.
        /// </summary>
        public async Task OnEndWktEditionWizard(WktEditionOutput output)
        {
            try
            {
                var mapElements = WktConverter.GetShapes(output.Wkt);
                if (mapElements.Count > 1)
                {
                    AppLogManager.Log($"Only one MapElements expected instead of {mapElements.Count}", AppLogManager.LogType.Map);
                }

                if (!mapElements.Any() || output.DiscardChanges)
                {
                    return;
                }

                // The "updateObject" key stops a second validation from running a parallel update.
                await TaskHelper.ReentryBlocker("updateObject", async () =>
                {
                    var mapElement = mapElements.First();
                    // The full object is loaded by id, and that object, not the summary, is what
                    // Update saves.
                    var obsObj = await FormDataManager.Instance.GetSelvedexObject(_editionSelectedObject.Id);

                    // Only the geometry of the shape's type is replaced. A point sets latitude and
                    // longitude and leaves lines and areas as they were, while a line or area
                    // replaces the whole list with one element. Any other shape type changes
                    // nothing, but the object is still saved.
                    switch (mapElement.ShapeType)
                    {
                        case MapShapeType.Point:
                            {
                                obsObj.Longitude = ((UnitPoint)mapElement).Longitude;
                                obsObj.Latitude = ((UnitPoint)mapElement).Latitude;
                                break;
                            }
                        case MapShapeType.Polyline:
                            {
                                obsObj.Polylines = new List<UnitPolyline>() { (UnitPolyline)mapElement };
                                // Unlike the point case, replacing a list is followed by an
                                // explicit change notification for that property.
                                obsObj.NotifyPropertyChanged(true, nameof(obsObj.Polylines));
                                break;
                            }
                        case MapShapeType.Polygon:
                            {
                                obsObj.Polygons = new List<UnitPolygon>() { (UnitPolygon)mapElement };
                                obsObj.NotifyPropertyChanged(true, nameof(obsObj.Polygons));
                                break;
                            }
                    }

                    await FormDataManager.Instance.Update(obsObj);
                    // Nearby objects are cleared after the save, so the map drops summaries that
                    // still hold the old geometry.
                    ClearNearByObjects();
                });
            }
            finally
            {
                CloseWktEditionWizard();
            }
        }

        /// <summary>
        /// Raising null removes the editor before the shared close-all command resets drawing
        /// state.
        /// </summary>
        public void CloseWktEditionWizard()
        {
            WktEditionVMChanged?.Invoke(this, null);
            CloseAllWizardsCommand.Execute(null);
        }

        #region measurement

        public event EventHandler<WktMeasureViewModel> WktMeasureVMChanged;

        /// <summary>
        /// Closes in the same order as the edition tool: hide the measure view, then run the
        /// close-all command.
        /// </summary>
        public void CloseWktMeasure()
        {
            WktMeasureVMChanged?.Invoke(this, null);
            CloseAllWizardsCommand.Execute(null);
        }
        #endregion

        #endregion
    }
}
