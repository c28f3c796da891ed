/*
 * Drives a two-step wizard for creating an object from the map. When the toggle message opens it,
 * it resets to step 0 and loads the creatable forms through the create-form list view model, or
 * sends an error if there are none. Picking a geolocated form moves to step 1 and raises
 * WktEditorChanged with a new editor so the user can draw a shape, which OnMapWktEditionValidated
 * then turns into a creation context. A non-geolocated form goes straight to the form page with no
 * position. Both creation paths end in CloseWizard, which resets the step, hides the editor and
 * runs MapViewModel's close-all command.
 */
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Client.Common.Tools.Messages;
using static LanraVel.Client.Common.Tools.Messages.Message;
using static LanraVel.Client.Common.Tools.Messages.MessageHelper;
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Client.Common.Views.Form.Factory;
using LanraVel.Common.Framework.Manager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unit.Common.Model.Map.Shapes;
using Unit.Common.Tools.Map;
using Xamarin.Forms;
using WktConverter = Unit.Common.Tools.Map.WktConverter;
using MapElement = Unit.Common.Model.Map.Shapes.IShape;
using LanraVel.Client.Common.ViewModels.Map.Placement;
using Unit.Common.Tools.Map.Coordinates;
using LanraVel.Client.Common.Domain.Manager.Data;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Models.Map.WktEdition;

namespace LanraVel.Client.Common.ViewModels.Map
{
    public class MapCreationWizardViewModel : BaseViewModel
    {
        /// <summary>
        /// Resolved through the locator on every access rather than stored, so it always returns
        /// the instance the locator currently holds.
        /// </summary>
        private MapViewModel _mapViewModel => CrossViewModelLocator.Instance.MapViewModel;

        private List<MandantFormList> _mandantsForms;

        public List<MandantFormList> MandantsForms
        {
            get => _mandantsForms;
            set => Set(ref _mandantsForms, value);
        }
        /// <summary>
        /// Set from the view's form list; OnFormSelected and OnMapWktEditionValidated read its Form
        /// and Mandant, so it must be set before FormSelectedCommand runs.
        /// </summary>
        public MandantFormChoice SelectedForm { get; set; }

        /// <summary>
        /// Raised with a new editor to show the shape editor and with null to hide it.
        /// </summary>
        public event EventHandler<WktEditorViewModel> WktEditorChanged;

        private bool _allowPinOnly;
        public bool AllowPinOnly
        {
            get => _allowPinOnly;
            set => Set(ref _allowPinOnly, value);
        }
        public Command CancelCommand { get; }
        public Command FormSelectedCommand { get; }
        public int CurrentStep { get; set; }
        public MapCreationWizardViewModel()
        {
            CancelCommand = new Command(OnCancelExecuted);
            FormSelectedCommand = new Command(OnFormSelected);
            // The wizard opens through the toggle message, so MapViewModel only has to send that
            // message.
            MapMessageHelper.RegisterToggleCreationWizard(this, OnToggleCreationWizard);
        }

        private async void OnToggleCreationWizard(bool open)
        {
            // Close messages are ignored here; closing goes through CloseWizard.
            if (!open)
                return;

            // Step and selection are reset before the await, so a reopened wizard does not start
            // from the form chosen last time.
            CurrentStep = 0;
            SelectedForm = null;
            FormCreationHelper.SendCreationWizardGoToStep(0);

            var createFormVm = CrossViewModelLocator.Instance.CreateFormListViewModel;
            await createFormVm.FillCreateFormList();

            // When no form can be created, MandantsForms keeps its previous value and the error
            // message is the only feedback.
            if (createFormVm.CountPossibleForms() == 0)
            {
                ErrorMessageHelper.Send(new ErrorMessage(ResStrings.NoFormFound_Msg));
                return;
            }

            MandantsForms = createFormVm.MandantsForms;
        }

        private async void OnFormSelected(object obj)
        {
            // OnMapWktEditionValidated uses the same "createObject" key, so a double tap or an
            // overlapping validation cannot start two creations at once.
            await TaskHelper.ReentryBlocker("createObject", async () =>
            {
                CurrentStep = 1;
                // A geolocated form needs a shape first: the editor is shown, the step message is
                // sent, and the wizard stays open until the edition is validated.
                if (SelectedForm.Form.IsGeolocated)
                {
                    WktEditorChanged?.Invoke(this, new WktEditorViewModel());
                    FormCreationHelper.SendCreationWizardGoToStep(CurrentStep);
                    return;
                }

                using (await HudHelper.Instance.GetBusyHud())
                {
                    // All four location arguments are null because a non-geolocated object has no
                    // position, line or area.
                    var objCreationContext = await FormDataManager.Instance.GetNewObjectCreationContext(null, null, null, null);
                    objCreationContext.CompleteNewObjectCreationContext(SelectedForm.Form, SelectedForm.Mandant.Id);
                    await NavigationManager.NavigateToFormPage(await FormFactory.Instance.CreateFormPage(objCreationContext));
                }

                // Reached only for non-geolocated forms, after navigating to the form page.
                CloseWizard();
            });
        }

        private async void OnCancelExecuted(object obj) => CloseWizard();

        /// <summary>
        /// Called when the shape editor finishes. The finally block closes the wizard on every
        /// exit, including a discard, an empty WKT or an exception.
        /// </summary>
        public async Task OnMapWktEditionValidated(WktEditionOutput output)
        {
            try
            {
                var mapElements = WktConverter.GetShapes(output.Wkt);
                // Extra shapes are only logged; the first shape is the one used.
                if (mapElements.Count > 1)
                {
                    AppLogManager.Log($"Only one MapElements expected instead of {mapElements.Count}", AppLogManager.LogType.Map);
                }

                if (!mapElements.Any() || output.DiscardChanges)
                {
                    return;
                }

                var mapElement = mapElements.First();

                await TaskHelper.ReentryBlocker("createObject", async () =>
                {
                    // The centre of the shape's points becomes the single reference coordinate, so
                    // a line or an area also gets one position.
                    var coordinates = MapCoordinatesHelper.GetCenter(mapElement.GetPoints());

                    using (await HudHelper.Instance.GetBusyHud())
                    {
                        // Only the argument that matches the shape type is filled: a point passes
                        // just the centre, a polyline fills the second argument and a polygon the
                        // third.
                        var objCreationContext = await FormDataManager.Instance.GetNewObjectCreationContext(coordinates,
                            mapElement.ShapeType == MapShapeType.Polyline ? (UnitPolyline)mapElement : null,
                            mapElement.ShapeType == MapShapeType.Polygon ? (UnitPolygon)mapElement : null);
                        objCreationContext.CompleteNewObjectCreationContext(SelectedForm.Form, SelectedForm.Mandant.Id);
                        await NavigationManager.NavigateToFormPage(await FormFactory.Instance.CreateFormPage(objCreationContext));
                    }
                });
            }
            finally
            {
                CloseWizard();
            }
        }

        /// <summary>
        /// Resets the step and raises the editor event with null before running MapViewModel's
        /// close-all command.
        /// </summary>
        public void CloseWizard()
        {
            CurrentStep = 0;
            WktEditorChanged?.Invoke(this, null);
            _mapViewModel.CloseAllWizardsCommand.Execute(null);
        }
    }
}
