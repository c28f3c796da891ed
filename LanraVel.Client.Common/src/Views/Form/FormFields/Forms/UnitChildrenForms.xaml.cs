/*
 * Shows the child objects linked to one field of the current form as a list, and lets the user
 * filter them, open one, create a new child or delete one after confirmation. The constructor
 * builds the commands, binds the field as `Source` and fills the list through `BindSubForms`,
 * which every later refresh (filter text, deletion callback, `OnSubFormsUpdated`) also goes
 * through. Creation builds an object-creation context, asks `CreateFormListViewModel` which forms
 * are possible, and then either opens the only possible form directly (through the map WKT editor
 * when the link needs map placement) or pushes `ChooseFormPage`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using GalaSoft.MvvmLight.Command;

using Unit.Client.Common.Map;
using Unit.Common.Model.Map.MapElements;
using Unit.Common.Model.Map.Shapes;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using LanraVel.Client.Common.Domain;
using LanraVel.Client.Common.Domain.Context;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Domain.Manager.Data;
using LanraVel.Client.Common.Models.Map.WktEdition;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Client.Common.Tools.Messages;
using static LanraVel.Client.Common.Tools.Messages.Message;
using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Client.Common.ViewModels.Map;
using LanraVel.Client.Common.Views.Form.FormFields.Base;
using LanraVel.Client.Common.Views.Form.Factory;
using LanraVel.Client.Common.Views.Map;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.FormData;

namespace LanraVel.Client.Common.Views.Form.FormFields.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnitChildrenForms : FormFieldControlBase
    {
        public Command AddSubFormCmd { get; set; }
        public RelayCommand<SelvedexObjectSummary> DeleteChildFormCmd { get; set; }

        public UnitChildrenForms(FormViewModel viewModel, SelvedexObjectFieldModel field) : base(viewModel)
        {
            // Both commands are built before `InitializeComponent` and before the null check, so
            // they exist even when no field is given.
            AddSubFormCmd = new Command(ExecuteAddSubFormCmd, CanExecuteAddSubFormCmd);
            DeleteChildFormCmd = new RelayCommand<SelvedexObjectSummary>(ExecuteDeleteChildFormCmd, CanExecuteDeleteChildFormCmd);

            InitializeComponent();
            Source = field;
            // With a null field the control stays unbound: no label, no binding context and an
            // empty list.
            if (Source == null) return;
            this.BindingContext = Source;
            Lbl.Text = Source.FormFieldDefinition.GetName(this.ViewModel.CodeLanguage);
            BindSubForms();
        }

        public void OnSubFormsUpdated()
        {
            // Finds the field with the same definition id in the view model's current data;
            // `SingleOrDefault` throws if several fields share that id. Swapping `Source` keeps
            // the control reading the current field instance rather than a stale one.
            var field = ViewModel.Source.Fields.SingleOrDefault(f => f.FormFieldDefinitionId == Source.FormFieldDefinitionId);
            if (field != Source)
            {
                Source = field;
            }
            BindSubForms();
        }

        /// <summary>
        /// Declared async void, so it can be used as a plain deletion callback; its exceptions
        /// never reach the caller.
        /// </summary>
        public async void BindSubForms()
        {
            // The filter is null when the search bar is empty, which lets every child through.
            string filter = ListSearchBar.Text?.ToLower();

            // Sorts by `Order`, then by `Number` with empty numbers compared as "ZZZZZ", then by
            // creation date. For equal `Order` and numbers "A2", "" and "A1", the result is A1,
            // A2, then the unnumbered item.
            var items = Source.Values
               .Where(v => v.ValueChild != null && (string.IsNullOrEmpty(filter) || Filter(v.ValueChild, filter)))
               .OrderBy(o => o.Order)
               .ThenBy(o => string.IsNullOrEmpty(o.ValueChild?.Number) ? "ZZZZZ" : o.ValueChild.Number)
               .ThenBy(o => o.CreateDateOffset)
               .Select(v => (SelvedexObjectSummary) v.ValueChild)
               .ToList();

            // For campaign forms, only children whose `Id` appears among the authorized root items
            // remain, and they are re-sorted by `Number`, replacing the earlier ordering.
            if (ViewModel.Source.FormDefinition.Type == FormType.Campaign)
            {
                var authorizedItems = await ViewModel.GetAuthorizedCampaignRootItems(ViewModel.Source.Id);
                items = items.Where(i => authorizedItems.Any(authItem => authItem.Id == i.Id)).OrderBy(i => i.Number).ToList();
            }


            // The await above may resume off the UI thread, so the list controls are updated on
            // the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                LstChildren.ItemsSource = items;
                // Each row is given 60 units plus 6 of padding; three items give a height of 186.
                LstChildren.HeightRequest = items.Count * 60 + 6;
                LstChildren.IsVisible = items.Count > 0;
                // The search bar stays visible while a filter is active, so the user can still
                // clear it after the results drop to ten or fewer.
                ListSearchBar.IsVisible = items.Count > 10 || !string.IsNullOrEmpty(filter);
            });
        }

        private bool Filter(ISelvedexObjectSummary summary, string filter)
        {
            // Case-insensitive substring match on `Number` or `Name`; a null value counts as no
            // match.
            return (summary.Number?.ToLower().Contains(filter) ?? false) || (summary.Name?.ToLower().Contains(filter) ?? false);
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
        }

        #region AddSubForm

        private bool CanExecuteAddSubFormCmd()
        {
            return ViewModel.IsAddChildrenAllowed;
        }

        private async void ExecuteAddSubFormCmd()
        { // Starts a process of form creation (ask the user for form type choice)
            // The busy HUD stays up until the whole creation flow, including the awaited
            // navigation, has finished.
            using (await HudHelper.Instance.GetBusyHud())
            {
                await TaskHelper.ReentryBlocker("createObject", async () => {

                    // The new child context uses the parent object's coordinates, no polyline or
                    // polygon, and this field as the link to the parent.
                    ObjectCreationContext newChildObjectContext = await FormDataManager.Instance.GetNewObjectCreationContext(Source.SelvedexObject.GetCoordinates(), (UnitPolyline)null, (UnitPolygon)null, Source);

                    CreateFormListViewModel chooseFormVm = CrossViewModelLocator.Instance.CreateFormListViewModel;

                    await chooseFormVm.FillCreateFormList(newChildObjectContext);

                    var availableFormChoiceCount = chooseFormVm.CountPossibleForms();
                    // No possible form: show an error and stop.
                    if (availableFormChoiceCount == 0)
                    {
                        MessageHelper.ErrorMessageHelper.Send(new ErrorMessage(ResStrings.NoFormFound_Msg));
                        return;
                    }

                    if (availableFormChoiceCount == 1)
                    {
                        // Search unique possible form
                        List<MandantFormList> mandants = chooseFormVm.MandantsForms;
                        MandantFormChoice onlyOneFormMandant = null;
                        // With exactly one possible form, the first mandant list with a single
                        // entry holds it; if no such list exists, the search throws.
                        foreach (MandantFormList mandant in mandants)
                        {
                            if (mandant.Count == 1)
                            {
                                onlyOneFormMandant = mandant[0];    // Found !
                                break;
                            }
                        }
                        if (onlyOneFormMandant == null)
                            throw new NotSupportedException("Search unique possible form-mandant failed");

                        // Create the new form context
                        newChildObjectContext.CompleteNewObjectCreationContext(onlyOneFormMandant.Form, onlyOneFormMandant.Mandant.Id);
                        
                        // Links that need map placement first open the WKT editor modally; its
                        // callback creates the form page once the geometry is saved.
                        if (newChildObjectContext.ChoosenSubFormLinkModel != null && newChildObjectContext.ChoosenSubFormLinkModel.MapPlacement)
                        {
                            WktEditionInput input = new WktEditionInput
                            {
                                DefaultMapExtent = ViewModel.Source.FormDefinition.IsGeolocated ?
                                    CrossViewModelLocator.Instance.MapViewModel.MapExtent : ViewModel.Source.GetCoordinates().ToMapExtent(),
                                CanSaveOnCancelPopup = false,
                                ChangeTrackerPopupTtl = ResStrings.WktEditorCancel_Creation_Ttl,
                                ObjectCreationContext = newChildObjectContext,
                                Callback = OnCreateAndPushSubForm
                            };
                            await Navigation.PushModalAsync(new MapWktEditorPage(input));
                        }
                        else
                        {
                            await NavigationManager.NavigateToFormPage(await FormFactory.Instance.CreateFormPage(newChildObjectContext));
                        }
                        return;
                    }
                
                    // More than one possible form: the choice is left to `ChooseFormPage`, after
                    // `chooseFormVm` has been filled above.
                    await NavigationManager.PushAsync(new ChooseFormPage());

                });
            }
        }

        // A sub-form of a map sub-form has been saved
        private async Task OnCreateAndPushSubForm(WktEditionOutput output)
        {
            // The editor output is handed to `NavigationManager`, which creates and opens the
            // child form page.
            await NavigationManager.CreateAndPushFormPage(output);
        }

        #endregion

        #region Delete

        private bool CanExecuteDeleteChildFormCmd(SelvedexObjectSummary arg)
        {
            return ViewModel.IsDeleteChildrenAllowed;
        }

        private void ExecuteDeleteChildFormCmd(SelvedexObjectSummary objectSummaryToDelete)
        {
            // Asks for confirmation; the deletion runs only if the user confirms.
            MessageHelper.NotificationMessageHelper.Send(new NotificationMessage(ResStrings.DeleteObservation_Msg, ResStrings.ConfirmDelete_Ttl, ResStrings.Ok_Btn, ResStrings.Cancel_Btn,
                async (isConfirmed) =>
                {
                    if (!isConfirmed) return;

                    // The child is detached from this field, and `BindSubForms` is passed as the
                    // callback to refresh the list afterwards.
                    await ViewModel.OnDeleteSelvedexObject(new DeleteSelvedexObjectMessage()
                    {
                        ObjectToDeleteId = objectSummaryToDelete.Id,
                        DetachFromField = Source,
                        Callback = BindSubForms
                    });

                }));
        }

        #endregion

        #region UI handler

        private void OnFilterTextChanged(object sender, TextChangedEventArgs e)
        {
            // Every change of the search text rebuilds the list.
            BindSubForms();
        }

        private async void OnItemSelected(object sender, ItemTappedEventArgs e)
        { // Occurs when a child Form is tapped (i.e. to open its form view)
            // Runs under the "openObject" key, so taps are handled one at a time.
            await TaskHelper.ReentryBlocker("openObject", async () =>
            { // Wait only one operation at time
                using (await HudHelper.Instance.GetBusyHud())
                {
                    // Taps on anything other than an object summary are ignored.
                    if (!(e.Item is SelvedexObjectSummary summary))
                        return;

                    await NavigationManager.NavigateToFormPage(summary.Id);

                    // Clearing the selection lets the same child be tapped again later.
                    LstChildren.SelectedItem = null;
                }
            });
        }

        #endregion
    }
}
