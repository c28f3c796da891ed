/*
 * Embeds a child form inside a parent form field by placing a child form page's content in
 * NestedContentView. On each appearance it takes the child object id from the newest field value.
 * With no id and an editable field it creates a new child object and page; with an id it renders
 * the existing object. Both paths pass through PrepareNestedPage, which stores the child view
 * model and a weak page reference that the appear and disappear handlers later use. On
 * disappearing, the child view model is marked hidden, the child page is told to disappear, and
 * the child is saved.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using LanraVel.Client.Common.Domain.Context;
using LanraVel.Client.Common.Domain.Manager.Data;
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Client.Common.Views.Form.Factory;
using LanraVel.Client.Common.Views.Form.FormFields.Base;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Model.FormData;
using Unit.Common.Model.Map.Shapes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Form.FormFields.Forms {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnitNestedForm : FormFieldControlBase {
        /// <summary>
        /// Held weakly, so OnAppearing and OnDisappearing throw NotSupportedException if the page
        /// has been collected.
        /// </summary>
        private WeakReference<FormPage> _nestedFormPage;
        private Guid? _nestedObjectId;
        private FormViewModel _nestedViewModel;

        public UnitNestedForm(FormViewModel viewModel, SelvedexObjectFieldModel field) : base(viewModel) {
            InitializeComponent();

            Source = field;
            if (Source == null) {
                return;
            }

            BindingContext = Source;
        }

        public override async void OnAppearing() {
            base.OnAppearing();

            if (Source == null) {
                return;
            }

            // Only the newest value counts. If two values exist, the one with the later
            // CreateDateOffset supplies the child id. The result is null when there are no values
            // or the newest has no child id.
            _nestedObjectId = Source.Values
                .OrderByDescending(v => v.CreateDateOffset)
                .FirstOrDefault()
                ?.ValueChildId;

            if (_nestedObjectId == null) {
                if (Source.FormFieldDefinition.IsReadOnly) {
                    // not editable; nothing to do here.
                    return;
                }
                
                // create new nested form
                await CreateNestedForm();
                
            } else {
                // render existing nested form
                await RenderNestedForm();
            }

            // Stays null when the factory returned a FormRenderingFailedPage, or when the field is
            // read-only with no child. The failure content is still shown, but no refresh runs.
            if (_nestedViewModel == null) {
                // something went wrong..
                return;
            }
            
            _nestedViewModel.HasDisappeared = false;
            if (!_nestedFormPage.TryGetTarget(out var nestedFormPage)) {
                throw new NotSupportedException();
            }
            nestedFormPage?.Appear();
            await _nestedViewModel.Refresh();
        }

        public override async void OnDisappearing() {
            // Without a prepared child form there is nothing to save. base.OnDisappearing is
            // skipped too in that case.
            if (_nestedViewModel == null) {
                return;
            }

            // The view model is flagged hidden before the page disappears and the save is awaited.
            _nestedViewModel.HasDisappeared = true;

            base.OnDisappearing();
            
            if (!_nestedFormPage.TryGetTarget(out var nestedFormPage)) {
                throw new NotSupportedException();
            }
            nestedFormPage.Disappear();
            await _nestedViewModel.Save();
        }

        /// <summary>
        /// Creates a new nested form and remembers the id of its new object
        /// </summary>
        private async Task CreateNestedForm() {
            // create new nested form creation context
            var context = await FormDataManager.Instance.GetNewObjectCreationContext(
                Source.SelvedexObject.GetCoordinates(),
                null,
                null,
                Source);

            // Only the first sub-form link is used to build the child form.
            var formLink = Source.FormFieldDefinition.SubFormLinks.FirstOrDefault();
            if (formLink == null) {
                throw new NotSupportedException($"No nested form defined for field {Source.FormFieldDefinitionId}");
            }

            // The object's own mandant is preferred. Otherwise the first mandant of its form
            // definition is used.
            var mandantId = Source.SelvedexObject.MandantId ??
                            Source.SelvedexObject.FormDefinition.FormMandants.FirstOrDefault()?.MandantId;
            if (mandantId == null) {
                throw new NotSupportedException($"No mandant id found for field {Source.FormFieldDefinitionId}");
            }
            
            context.CompleteNewObjectCreationContext(formLink.SubFormId, mandantId.Value, false);

            var formPage = await FormFactory.Instance.CreateFormPage(context);

            if (formPage is FormRenderingFailedPage) {
                NestedContentView.Content = formPage.Content;
                return;
            }
            
            // must be a form page
            PrepareNestedPage((FormPage) formPage);
            
            // Records the id of the newly created child object from the prepared view model.
            _nestedObjectId = _nestedViewModel.Source.Id;
        }

        private void PrepareNestedPage(FormPage formPage) {
            _nestedViewModel = formPage.ViewModel;
            _nestedFormPage = new WeakReference<FormPage>(formPage);
            // add form content
            NestedContentView.Content = formPage.Content;
        }

        /// <summary>
        /// Renders an existing nested form
        /// </summary>
        private async Task RenderNestedForm() {
            // Content is already set when an earlier appearance built the page. The existing view
            // model and page reference are reused. If that earlier content was a failure page,
            // _nestedViewModel remains null.
            if (NestedContentView.Content != null) {
                return;
            }
            var formPage = await FormFactory.Instance.CreateFormPage(_nestedObjectId.Value, true);
            if (formPage is FormRenderingFailedPage) {
                _nestedViewModel = null;
                
                NestedContentView.Content = formPage.Content;
                return;
            }

            // object found; must be a form page
            PrepareNestedPage((FormPage) formPage);
        }

        /// <summary>
        /// Only the view model reference is cleared. The weak page reference is left as it is.
        /// </summary>
        public override void Dispose() {
            base.Dispose();
            _nestedViewModel = null;
        }
    }
}
