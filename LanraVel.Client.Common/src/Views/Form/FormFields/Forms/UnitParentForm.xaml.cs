/*
 * Shows the parent object of the form's current object and lets the user open it, link a new
 * parent or remove the link. The parent summary is loaded through ViewModel.GetParentSummary when
 * the control appears, or when OnParentUpdated receives the current ParentId. Each assignment of
 * ParentObjectSummary recomputes whether the add link is visible and refreshes the commands'
 * enabled states. Linking pushes a ParentSelectionPage built from a selection context. Unlinking
 * edits and saves both parent and child, then reloads the summary.
 */
using LanraVel.Client.Common.Domain;
using LanraVel.Client.Common.Domain.Context;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Client.Common.Views.List;
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.FormData;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Domain.Manager.Data;
using LanraVel.Client.Common.Tools.Messages;
using static LanraVel.Client.Common.Tools.Messages.Message;

namespace LanraVel.Client.Common.Views.Form.FormFields.Forms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnitParentForm : FormFields.Base.FormFieldControlBase
    {
        #region Members

        private SelvedexObjectSummary _parentObjectSummary;
        private bool _isAddLinkToParentVisible;
        #endregion

        #region Properties

        public SelvedexObjectSummary ParentObjectSummary
        {
            get => _parentObjectSummary;
            set
            {
                _parentObjectSummary = value;
                // The add link shows only when no parent is known and the field is editable; with
                // no parent but a read-only definition, this ends as false.
                IsAddLinkToParentVisible = ParentObjectSummary == null;
                if (Source?.FormFieldDefinition != null)
                {
                    IsAddLinkToParentVisible &= !Source.FormFieldDefinition.IsReadOnly;
                }

                // The add and delete commands' CanExecute depend on ParentObjectSummary, so they
                // are re-queried after every assignment; the null checks cover calls made before
                // the commands exist.
                RefreshCommands();

                OnPropertyChanged();
            }
        }

        public bool IsAddLinkToParentVisible
        {
            get => _isAddLinkToParentVisible;
            set
            {
                _isAddLinkToParentVisible = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Commands
        public Command SelectParentFormCmd { get; set; }
        public Command AddParentFormCmd { get; set; }
        public Command DeleteParentFormLinkCmd { get; set; } 
        #endregion

        public UnitParentForm(FormViewModel viewModel, SelvedexObjectFieldModel field) : base(viewModel)
        {
            SelectParentFormCmd = new Command(ExecuteSelectParentFormCmd);
            AddParentFormCmd = new Command(ExecuteAddParentFormCmd, CanExecuteAddParentFormCmd);
            DeleteParentFormLinkCmd = new Command(ExecuteDeleteParentFormLinkCmd, CanExecuteDeleteParentFormLinkCmd);

            InitializeComponent();

            Source = field;
            BindingContext = Source;

            // With no field model the control keeps its default label and is never bound to the
            // view model.
            if (Source == null)
            {
                return;
            }

            BindToViewModel();

            Lbl.Text = Source.FormFieldDefinition.GetName(viewModel.CodeLanguage);
        }
        
        /// <summary>
        /// Updates for any object other than the current ParentId are ignored, so only a change to
        /// this object's own parent triggers a reload.
        /// </summary>
        public async void OnParentUpdated(Guid updatedObject)
        {
            if (Source == null || Source.SelvedexObject.ParentId != updatedObject)
            {
                return;
            }

            await BindParent();
        }

        public override async void OnAppearing()
        {
            base.OnAppearing();
            
            await BindParent();
        }

        /// <summary>
        /// Both the appearing and update paths route through this, so the summary, visibility flag
        /// and command states change together.
        /// </summary>
        public async Task BindParent()
        {
            ParentObjectSummary = await ViewModel.GetParentSummary();
        }

        private void RefreshCommands()
        {
            SelectParentFormCmd?.ChangeCanExecute();
            AddParentFormCmd?.ChangeCanExecute();
            DeleteParentFormLinkCmd?.ChangeCanExecute();
        }

        #region Commands

        /// <summary>
        /// This command has no CanExecute, so it is always enabled; with no ParentId it runs but
        /// navigates nowhere.
        /// </summary>
        private async void ExecuteSelectParentFormCmd()
        {
            await TaskHelper.ReentryBlocker("openObject", async () =>
            {
                if (Source.SelvedexObject.ParentId.HasValue)
                {
                    await NavigationManager.NavigateToFormPage(Source.SelvedexObject.ParentId.Value);
                }
            });
        }

        /// <summary>
        /// Enabled only while no parent is linked and the field definition is not read-only.
        /// </summary>
        private bool CanExecuteAddParentFormCmd() =>
            ParentObjectSummary == null && !Source.FormFieldDefinition.IsReadOnly;

        private async void ExecuteAddParentFormCmd()
        {
            var selectionContext = await FormDataManager.Instance.GetObjectSelectionContext(Source.SelvedexObject);

            // Without a target parent form there is nothing to choose from, so an error message is
            // sent and no page is pushed.
            if (selectionContext.TargetParentForm == null)
            {
                LanraVel.Client.Common.Tools.Messages.MessageHelper.ErrorMessageHelper.Send(new ErrorMessage(ResStrings.NoFormFound_Msg));
                return;
            }

            await NavigationManager.PushAsync(new ParentSelectionPage(selectionContext), false);
        }

        /// <summary>
        /// Enabled only while a parent is linked and the field is editable, which is what lets the
        /// handler below read ParentId.Value.
        /// </summary>
        private bool CanExecuteDeleteParentFormLinkCmd() =>
            ParentObjectSummary != null && !Source.FormFieldDefinition.IsReadOnly;

        private async void ExecuteDeleteParentFormLinkCmd()
        {
            var child = Source.SelvedexObject;

            // The parent's sub-form fields drop the child, and the child becomes the root of its
            // own hierarchy; both are saved and queued for sync.
            using (var parent = await FormDataManager.Instance.GetSelvedexObject(child.ParentId.Value, false, false))
            {
                // If the parent cannot be loaded its fields are left alone, but the child is still
                // detached below.
                if (parent != null)
                {
                    // Only SubForm and SubFormBezugspunkt fields hold child links; in each, the
                    // value whose ValueChildId equals the child's Id is marked deleted.
                    foreach (var subFormField in parent.Fields.Where(f => f.FormFieldDefinition.FieldType == FormFieldType.SubForm || f.FormFieldDefinition.FieldType == FormFieldType.SubFormBezugspunkt))
                    {
                        subFormField.MarkAsDeleted(subFormField.Values.FirstOrDefault(v => v.ValueChildId == child.Id));
                    }
                    await FormDataManager.Instance.Update(parent);
                }
            }

            // Clearing ParentId and pointing RootId at itself makes the child the root of its own
            // hierarchy.
            child.ParentId = null;
            child.RootId = child.Id;
            await FormDataManager.Instance.Update(child);

            // Reloading the summary updates the add and delete commands' states and the add link's
            // visibility from the saved data.
            await BindParent();
        }
        #endregion
    }
}
