/*
 * Lets the user pick a parent object for a child object, or create a new parent. Assigning
 * SelectionContext validates it and derives the form filter, the create permission and the title.
 * Initialize must come after that assignment, because it loads the filtered summaries using the
 * map's centre coordinates and resolves the form name. Selecting a summary loads the full object,
 * sets it as the child's parent and navigates back. Creating opens a form page for a new object
 * and then removes the selection page from the navigation stack.
 */
using LanraVel.Client.Common.Domain;
using LanraVel.Client.Common.Domain.Context;
using LanraVel.Client.Common.Services.Interfaces;
using LanraVel.Common.Framework.Manager;
using System.Collections.ObjectModel;
using LanraVel.Client.Common.Tools.Extensions;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Common.Model.FormData;
using LanraVel.Client.Common.Domain.Manager.Data;
using System;
using System.Threading.Tasks;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Client.Common.Domain.Manager.FormDefinition;
using Xamarin.Forms;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.FormDefinition;
using System.Linq;
using LanraVel.Client.Common.Views.Form.Factory;
using LanraVel.Client.Common.Views.List;

namespace LanraVel.Client.Common.ViewModels.List
{
    public class ParentSelectionViewModel : BaseViewModel
    {
        #region Fields

        private IDeviceService _deviceService;

        private ParentSelectionContext _selectionContext;
        private bool _canCreateNewObject;
        private Guid? _formDefinitionIdFilter;
        private ObservableCollection<SelvedexObjectSummary> _filteredObjectList;
        private string _formDefinitionName;
        private string _title;
        #endregion

        #region Properties

        /// <summary>
        /// The setter writes the field directly and raises no property change for SelectionContext
        /// itself. It only triggers the derived updates.
        /// </summary>
        public ParentSelectionContext SelectionContext { get => _selectionContext; set { _selectionContext = value; OnSelectionContextChanged(); } }
        public bool CanCreateNewObject { get => _canCreateNewObject; set => Set(ref _canCreateNewObject, value); }
        public Command<SelvedexObjectSummary> SelectObjectCmd { get; }
        public Command CreateNewObjectCmd { get; }

        public Guid? FormDefinitionIdFilter { get => _formDefinitionIdFilter; set => Set(ref _formDefinitionIdFilter, value); }
        public ObservableCollection<SelvedexObjectSummary> FilteredObjectList { get => _filteredObjectList; set => Set(ref _filteredObjectList, value); }
        public string FormDefinitionName { get => _formDefinitionName; set => Set(ref _formDefinitionName, value); }
        public string Title { get => _title; set => Set(ref _title, value); }

        #endregion

        #region Constructor

        public ParentSelectionViewModel(IDeviceService deviceService)
        {
            _deviceService = deviceService;

            SelectObjectCmd = new Command<SelvedexObjectSummary>(ExecuteSelectObjectCmd);
            CreateNewObjectCmd = new Command(ExecuteCreateNewObjectCmd, () => CanCreateNewObject);
        }

        #endregion

        /// <summary>
        /// Calling this before SelectionContext is set leaves the filter null, and
        /// RefreshFilteredList then throws NotSupportedException.
        /// </summary>
        public async Task Initialize()
        {
            await RefreshFilteredList();

            if (FormDefinitionIdFilter != null)
            {
                FormDefinitionModel parentForm = await FormDefinitionCacheManager.Instance.GetById(FormDefinitionIdFilter.Value);
                FormDefinitionName = parentForm.GetName(CodeLanguage);
            }
        }


        private async Task RefreshFilteredList()
        {
            if (FormDefinitionIdFilter == null)
                throw new NotSupportedException("Empty filter not supported yet!");

            // The summaries are loaded relative to the map view model's current centre, so the
            // same filter can produce different results as the map moves.
            var coordinates = CrossViewModelLocator.Instance.MapViewModel.GetCenterCoordinates();
            var filteredObjects = await FormDataManager.Instance.LoadObjectSummariesByFormDefinitionId(FormDefinitionIdFilter.Value, coordinates);
            FilteredObjectList = new ObservableCollection<SelvedexObjectSummary>(filteredObjects);
        }

        private void OnSelectionContextChanged()
        {
            // Both checks run inside a property setter, so assigning null or a context without
            // TargetParentForm throws from the assignment itself.
            if (SelectionContext == null)
                throw new ArgumentNullException(nameof(SelectionContext));

            if (SelectionContext.TargetParentForm == null)
                throw new ArgumentNullException(nameof(SelectionContext.TargetParentForm));

            FormDefinitionIdFilter = SelectionContext.TargetParentForm.Id;
            CanCreateNewObject = SelectionContext.TargetParentForm.IsCreateAllowed;

            // SourceChildObject is dereferenced without a check. The title is the name of the
            // child's first ParentControl field, and it stays null when the form has no such
            // field.
            var fieldDefinition = SelectionContext.SourceChildObject.FormDefinition.Fields.FirstOrDefault(o => o.FieldType == FormFieldType.ParentControl);
            Title = fieldDefinition?.GetName(CodeLanguage);
        }

        private async void ExecuteSelectObjectCmd(SelvedexObjectSummary selectedObjectSummary)
        {
            using (await HudHelper.Instance.GetBusyHud())
            {
                // The parent is disposed once SetParentObject returns. Navigation back happens
                // only after the HUD is released.
                using (var parentObject = await FormDataManager.Instance.GetSelvedexObject(selectedObjectSummary.Id, false, true))
                {
                    await FormDataManager.Instance.SetParentObject(SelectionContext.SourceChildObject, parentObject);
                }
            }

            await NavigationManager.NavigateBack();
        }

        private async void ExecuteCreateNewObjectCmd()
        {
            await TaskHelper.ReentryBlocker("createObject", async () =>
            {
                // The creation context is built from the selection context, so the new object is
                // created for the target parent form.
                var creationContext = FormDataManager.Instance.GetNewObjectCreationContext(SelectionContext);

                var createdChildObjectPage = await FormFactory.Instance.CreateFormPage(creationContext);
                await NavigationManager.NavigateToFormPage(createdChildObjectPage);

                // The new form page is pushed first and ParentSelectionPage is then removed, so
                // going back from the new form skips the selection page.
                await NavigationManager.RemoveFromNavigationStack(typeof(ParentSelectionPage));
            });
        }
    }
}
