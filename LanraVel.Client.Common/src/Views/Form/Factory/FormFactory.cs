/*
 * Builds the page for a form object: it loads or creates the object and its view model, checks
 * that it has fields and a tab layout, then fills one tab view per layout tab with field controls.
 * Nested forms opened directly are shown through their parent's page, with the tab holding the
 * nested field selected. Field controls are chosen by field type, given margins and a visibility
 * binding, and registered with the field coordinator. Dynamic fields are grouped by definition
 * into containers of expanders, recursively. A debug switch replaces the server layout with one
 * generated tab per leading Order character and writes diagnostic text into field names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LanraVel.Client.Common.Domain.Context;
using LanraVel.Client.Common.Domain.Formula;
using LanraVel.Client.Common.Domain.Manager.Data;
using LanraVel.Client.Common.Domain.Manager.FormDefinition;
using LanraVel.Client.Common.Tools.Extensions;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Framework.Model;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.FormDefinition;
using LanraVel.Common.Model.FormDefinition.Layout;
using LanraVel.Client.Common.Views.Form;
using LanraVel.Client.Common.Views.Form.Coordinator;
using LanraVel.Client.Common.Views.Form.FormFields;
using LanraVel.Client.Common.Views.Form.FormFields.Interfaces;
using LanraVel.Client.Common.Views.Form.FormFields.Forms;
using LanraVel.Client.Common.Views.Form.FormFields.List;
using LanraVel.Client.Common.Views.Form.FormFields.Map;
using LanraVel.Client.Common.Views.Form.FormFields.Media.Pdf;
using LanraVel.Client.Common.Views.Form.FormFields.Media;
using LanraVel.Client.Common.ViewModels.Form;
using Xamarin.Forms;

namespace LanraVel.Client.Common.Views.Form.Factory
{
    public class FormFactory : SingletonBase<FormFactory>, ISingletonManageable
    {
        /// <summary>
        /// Holds a page by weak reference, so this result does not keep the page alive on its own,
        /// next to the view model it was built from.
        /// </summary>
        public class FormFactoryResult
        {
            public WeakReference<ContentPage>    ResultPage      { get; set; }
            public FormViewModel                 ResultViewModel { get; set; }
        }

        /// <summary>
        /// Plain static switch; nothing in this class reads it.
        /// </summary>
        public static bool DebugUi { get; set; }
        /// <summary>
        /// When set, each page build reloads the form definition caches, builds tabs from field
        /// Order strings instead of the layout, shows every field flat (no child nesting) and
        /// replaces field names with diagnostic text.
        /// </summary>
        public static bool DebugAllFields { get; set; }

        public FormFactory()
        {
        }

        /// <summary>
        /// Opens an existing object by id. Any exception from loading or rendering is caught and
        /// turned into a FormRenderingFailedPage carrying the message and stack trace, so callers
        /// always get a page back.
        /// </summary>
        public async Task<SelvedexBasePage> CreateFormPage(Guid selvedexObjectId, bool isNestedPage = false)
        {
            try
            {
                // Reloading FormDefinitionCache (old code without reload)
                if (DebugAllFields)
                {
                    await FormDefinitionCacheManager.Instance.ReloadCaches();
                }

                // The loaded model is disposed when this block ends, including on the nested-form
                // return path; only view models built from the id are kept.
                using (SelvedexObjectModel selvedexObject = await FormDataManager.Instance.GetSelvedexObject(selvedexObjectId, false, true))
                {
                    // A nested form opened on its own (not as an embedded page) is shown inside
                    // its parent instead: the parent is built with the protected overload and the
                    // matching tab is selected.
                    if (!isNestedPage && (selvedexObject.FormDefinition.Type == FormType.NestedForm || selvedexObject.FormDefinition.Type == FormType.NestedGridForm))
                    {
                        FormViewModel parentFormViewModel = FormCoordinator.Instance.GetLanraVelVmInstance(selvedexObject.ParentId.Value);
                        await parentFormViewModel.InitViewModel(selvedexObject.ParentId.Value);
                        SelvedexBasePage parentPage = await CreateFormPage(parentFormViewModel, false);

                        SelvedexObjectModel parentForm = parentFormViewModel.Source;

                        // SingleOrDefault throws if more than one nested form field on the parent
                        // points at this child, which lands in the catch below.
                        SelvedexObjectFieldModel nestedField = parentForm.Fields.SingleOrDefault(f => f.FormFieldDefinition.FieldType == FormFieldType.NestedForm &&
                                                                                               f.Values.Any(v => v.ValueChildId == selvedexObject.Id));
                        if (nestedField == null)
                        {
                            // Raised when the parent has no nested field referencing this child;
                            // the catch turns it into the failure page.
                            throw new Exception($"No nested form field found on {parentForm.Id} for child {selvedexObject.Id}");
                        }

                        // Finds the tab whose layout contains the nested field so the parent opens
                        // on it.
                        LayoutTabModel tabLayout = parentForm.FormDefinition.Layout.TabsLayout.FirstOrDefault(t => t.FieldsLayout.Any(l => l.FormFieldDefinitionId == nestedField.FormFieldDefinitionId));
                        FormCoordinator.Instance.SelectTab(parentForm.Id, tabLayout.Id);

                        return parentPage;
                    }

                    FormViewModel formViewModel = FormCoordinator.Instance.GetLanraVelVmInstance(selvedexObjectId);
                    await formViewModel.InitViewModel(selvedexObjectId);

                    SelvedexBasePage selvedexBasePage = await CreateFormPage(formViewModel, isNestedPage);

                    return selvedexBasePage;
                }
            }
            catch (Exception exception)
            {
                return new FormRenderingFailedPage($"Form rendering failed.\n\n{exception.Message}\n\nPlease contact Fabrikam Support.", exception.StackTrace);
            }
        }

        /// <summary>
        /// Creates a new object from the creation context, then renders it like an existing one; it
        /// is never treated as a nested page. Failures produce the same error page as the id
        /// overload.
        /// </summary>
        public async Task<SelvedexBasePage> CreateFormPage(ObjectCreationContext newObsCtxt)
        {
            try
            {
                // Reloading FormDefinitionCache (old code without reload)
                if (DebugAllFields)
                {
                    await FormDefinitionCacheManager.Instance.ReloadCaches();
                }

                SelvedexObjectModel selvedexObject    = await FormDataManager.Instance.InitializeNewSelvedexObject(newObsCtxt);
                FormViewModel      formViewModel    = FormCoordinator.Instance.GetLanraVelVmInstance(selvedexObject.Id);

                await formViewModel.InitViewModel(selvedexObject.Id);

                return await CreateFormPage(formViewModel, false);
            }
            catch (Exception e)
            {
                return new FormRenderingFailedPage($"Form rendering failed.\n\n{e.Message}\n\nPlease contact Fabrikam Support.", e.StackTrace);
            }
        }

        /// <summary>
        /// Core page builder shared by both public overloads. It has no catch of its own, so
        /// exceptions here reach the caller's catch. Tabs are added in Order, and formula and
        /// visibility evaluation run only at the end, after every control has been created and
        /// registered and the page has been handed to the coordinator.
        /// </summary>
        protected async Task<SelvedexBasePage> CreateFormPage(FormViewModel formViewModel, bool isNestedPage)
        {
            formViewModel.IsRadialMenuOpen = false;

            SelvedexObjectModel source = formViewModel.Source;

            // This is not wrong, the IsNew is a parameter to store how the object was created during the session.
            // This parameters is useful to request a unique object creation (baustelle) in new mode. We do not support the creation
            // of object without record during the session anymore. It was used by the picker field to consider adding entry for a new value
            // that was not existing on the list during the form creation, so do not keep that option open anymore.
            if (source.IsNew)
            {
                // Cleared on each render, so the flag only ever marks the first build of an
                // object.
                source.IsNew = false;
            }

            // An object with no fields gets an error page instead of an empty form.
            if (source?.Fields == null || source.Fields.Count == 0)
            {
                return new FormRenderingFailedPage("Form contains no value or the fields failed to load. Wrong server config.\n\n" + "Please contact Fabrikam Support.", null);
            }

            LayoutFormModel layoutForm = source.FormDefinition?.Layout;

            if (layoutForm == null || layoutForm.TabsLayout.Count == 0)
            {
                return new FormRenderingFailedPage("No layout has been defined for this smartphone resolution. Wrong server layout config.\n\n" + "Please contact Fabrikam Support.", null);
            }

            FormPage formPage = new FormPage(formViewModel, isNestedPage);

            // Tabs are shown sorted by their Order value, whatever order the layout lists them in.
            List<LayoutTabModel> orderedTabsLayout = layoutForm.TabsLayout.OrderBy(t => t.Order).ToList();
            if (orderedTabsLayout.Count == 0)
            {
                return new FormRenderingFailedPage("Form rendering failed.\n\n" + "No tab layout has been defined\n\n" + "Please contact Fabrikam Support.", null);
            }

            // -----------------------------------------------------------------------------
            // DEBUG MODE : EVERY FIELDS WILL BE VISIBLE IN AUTO GENERATED TAB
            // DISPLAYS VARIOUS FIELD INFORMATION : ID, NAME, FORMULAS, DEFAULT VALUE...
            if (DebugAllFields)
            {
                // The server layout is discarded and replaced by tabs built from the first
                // character of each field's Order string.
                orderedTabsLayout.Clear();
                LayoutTabModel tabLayout = null;
                string         tabName   = "___";
                int            tabIndex;
                int            fieldIndex = 0;
                foreach (SelvedexObjectFieldModel field in source.Fields.OrderBy(f => f.Order))
                {
                    // A field whose Order does not start with the current tab name opens a new
                    // tab. The first field always does, since no Order is expected to start with
                    // the initial "___" marker.
                    if (!field.Order.StartsWith(tabName))
                    {
                        // Example: Order "2.10" gives tab name "2", parsed to tab Order 2.
                        tabName = field.Order.Substring(0, 1);
                        if (!int.TryParse(tabName, out tabIndex))
                        {
                            // On a failed parse TryParse leaves tabIndex at 0, so the increment
                            // gives 1 for any non-digit tab name.
                            tabIndex++;
                        }
                        tabLayout = new LayoutTabModel()
                        {
                            NameDe = "Tab " + tabName,
                            NameFr = "Tab " + tabName,
                            NameEn = "Tab " + tabName,
                            NameIt = "Tab " + tabName,
                            Order  = tabIndex
                        };
                        orderedTabsLayout.Add(tabLayout);
                        fieldIndex = 0;
                    }
                    // Fields stack one per row in column 0, with the row counter reset for each
                    // new tab.
                    tabLayout?.FieldsLayout.Add(new LayoutFieldModel()
                    {
                        FormFieldDefinitionId = field.FormFieldDefinitionId,
                        Row                   = fieldIndex,
                        Column                = 0,
                        RowSpan               = 1,
                        ColumnSpan            = 1,
                        LayoutTabId           = tabLayout.Id
                    });
                    fieldIndex++;
                }

                // The generated tabs are written back into the definition, because
                // CreateFieldControls looks tabs up there by id.
                formViewModel.Source.FormDefinition.Layout.TabsLayout = orderedTabsLayout;
            }
            // - END DEBUG MODE -
            // -----------------------------------------------------------------------------

            int currentIndexTab = 0;
            foreach (LayoutTabModel tabLayout in orderedTabsLayout)
            {
                // The tab item carries the header text in the view model's language; the tab view
                // gets its zero-based position in the ordered list.
                FormTabItem     formTabItem       = new FormTabItem(tabLayout.Id, tabLayout.GetName(formViewModel.CodeLanguage));
                FormTabItemView formTabItemView   = new FormTabItemView(formViewModel, tabLayout.Id, currentIndexTab);
                List<IFormFieldControl> fieldList = CreateFieldControls(formViewModel, tabLayout.Id);

                // Tabs with no controls are still added, only left without fields.
                if (fieldList.Any())
                {
                    formTabItemView.SetFields(fieldList);
                }

                formPage.AddFormTab(formTabItem, formTabItemView);
                currentIndexTab++;
            }

            // The page title follows the view model's FormTitle property through data binding.
            formPage.SetBinding(Page.TitleProperty, new Binding("FormTitle"));

            FormCoordinator.Instance.AddFormPage(formViewModel, formPage);

            // Value formulas are evaluated before visibility formulas, both after the page exists.
            await FormulaManager.Instance.PostFormRenderingEvaluate(formViewModel.Source.Id);
            await FormulaVisibilityManager.Instance.PostFormRenderingEvaluate(formViewModel.Source.Id);

            return formPage;
        }


        /// <summary>
        /// Builds the controls for one tab at one nesting level. With no parent id only top-level
        /// fields are taken; containers call back in with their own definition id to build their
        /// children. Regular fields come first, ordered by layout Row, followed by one container
        /// per group of dynamic fields.
        /// </summary>
        public List<IFormFieldControl> CreateFieldControls(FormViewModel formViewModel, Guid tabLayoutId, Guid? parentFormFieldDefinitionId = null)
        {
            List<IFormFieldControl> generatedControls = new List<IFormFieldControl>();

            SelvedexObjectModel source = formViewModel.Source;
            // Single throws if the tab id is missing from the definition's layout or appears
            // twice.
            LayoutTabModel tabLayout = source.FormDefinition.Layout.TabsLayout.Single(t => t.Id == tabLayoutId);
            List<LayoutFieldModel> fieldsLayout = tabLayout.FieldsLayout;

            // Filter to only show fields owned by this field's FormFieldDefinitionModel.
            // i.e. Children fields.
            // Fields order is defined by LayoutTabModel.FieldsLayout.Row.
            List<SelvedexObjectFieldModel> fields = source.Fields
                .Where(f => f.FormFieldDefinition.IsValid() && !f.FormFieldDefinition.IsDynamicGroupField() &&
                                    fieldsLayout.Any(fl => fl.FormFieldDefinitionId == f.FormFieldDefinitionId) &&
                                    f.FormFieldDefinition.ParentId == parentFormFieldDefinitionId).OrderBy(f => fieldsLayout.Single(fl => fl.FormFieldDefinitionId == f.FormFieldDefinitionId).Row)
                .ToList();

            if (DebugAllFields)
            {
                // In debug mode the selection is redone by Order prefix only: for a tab with Order
                // 2, every field whose Order starts with "2" is taken, regardless of parent or
                // validity.
                fields = source.Fields
                    .Where(f => f.Order.StartsWith(tabLayout.Order.ToString())).OrderBy(f => f.Order)
                    .ToList();
            }

            foreach (SelvedexObjectFieldModel observationField in fields)
            {
                FormFieldDefinitionModel formFieldDefinition = observationField.FormFieldDefinition;

                // -----------------------------------------------------------------------------
                // DEBUG MODE
                if (DebugAllFields)
                {
                    // Diagnostic label: default order, localized name and definition id, followed
                    // by formula text and list item ids where they apply.
                    string debugText = $"{formFieldDefinition.DefaultOrder} {formFieldDefinition.GetName(formViewModel.CodeLanguage)}\n{formFieldDefinition.Id}";

                    if (formFieldDefinition.HasFormula())
                    {
                        debugText += $"\n {formFieldDefinition.FormulaDefinition}\n  {formFieldDefinition.FormulaValues}";
                    }

                    if (formFieldDefinition.LstDefaultItemId.HasValue && (formFieldDefinition.FieldType == FormFieldType.Segment || formFieldDefinition.FieldType == FormFieldType.Picker ||
                                                                          formFieldDefinition.FieldType == FormFieldType.ComboBox || formFieldDefinition.FieldType == FormFieldType.TreeView))
                    {
                        debugText += $"\nDefaultListitemId : {formFieldDefinition.LstDefaultItemId}";
                    }

                    if (observationField.Values.FirstOrDefault()?.ValueListItemId != null && (formFieldDefinition.FieldType == FormFieldType.Segment || formFieldDefinition.FieldType == FormFieldType.Picker ||
                                                                                               formFieldDefinition.FieldType == FormFieldType.ComboBox || formFieldDefinition.FieldType == FormFieldType.TreeView))
                    {
                        debugText += $"\nSelectedListitemId : {observationField.Values.FirstOrDefault()?.ValueListItemId}";
                    }

                    // Overwrites the definition's names in all four languages, so every language
                    // shows the diagnostic text.
                    formFieldDefinition.NameDe = formFieldDefinition.NameFr = formFieldDefinition.NameIt = formFieldDefinition.NameEn = debugText;
                }
                // - END DEBUG MODE -
                // -----------------------------------------------------------------------------

                bool hasChildren = formFieldDefinition.Children?.Count > 0;

                // Created controls are already registered with the field coordinator; the tab id
                // and layout are filled in here.
                IFormFieldControl formFieldControl = CreateFormFieldControl(formViewModel, observationField);
                formFieldControl.TabId = tabLayoutId;
                // The layout entry sets the grid row, column and spans of the control.
                formFieldControl.FieldLayout = fieldsLayout.Single(fl => fl.FormFieldDefinitionId == observationField.FormFieldDefinitionId);

                ((BindableObject)formFieldControl).FillGridAttributes(formFieldControl.FieldLayout);

                // Children are built only for containers. With the null-conditional call, a
                // control that is not an IFormFieldsContainer skips the whole call, so its
                // children's controls are never created. Debug mode keeps all fields flat.
                if (hasChildren && !DebugAllFields)
                {
                    (formFieldControl as IFormFieldsContainer)?.AddControls(
                        CreateFieldControls(formViewModel, tabLayoutId, observationField.FormFieldDefinitionId));
                }

                generatedControls.Add(formFieldControl);
            }

            // Only a DynamicFieldsContainer will be translated for UnitDynamicFields.
            // We need to create one DynamicFieldCollection container for each Guid. Each one will be placed on their LayoutFieldModel grid.
            IEnumerable<IGrouping<Guid, DynamicFieldModel>> dynamicGroup = 
                source.DynamicFields.Where(df => df.FieldDefinition?.ParentId == parentFormFieldDefinitionId).GroupBy(df => df.FieldDefinitionId);

            // One container per dynamic field definition; all instances sharing that definition go
            // into the same container.
            foreach (IGrouping<Guid, DynamicFieldModel> dynamicField in dynamicGroup)
            {
                Guid fieldDefinitionId = dynamicField.Key;
                LayoutFieldModel fieldLayout = fieldsLayout.SingleOrDefault(fl => fl.FormFieldDefinitionId == fieldDefinitionId);

                // Useful because sometimes, some obsolete or wrong dynamic fields exists in the DB but cannot be rendered, simply because their LayoutFieldModel doesn't exist.
                if (fieldLayout != null)
                {
                    // The container is placed where the definition's layout entry puts it.
                    DynamicFieldsContainer container = CreateDynamicFieldsContainer(dynamicField.ToList(), formViewModel, fieldLayout);
                    generatedControls.Add(container);
                }
            }


            return generatedControls;
        }


        /// <summary>
        /// Maps the field type to its control, applies margins, binds visibility and registers the
        /// control. Unknown types fall back to a text entry. The parent dynamic field id is passed
        /// only to photo controls.
        /// </summary>
        public IFormFieldControl CreateFormFieldControl(FormViewModel viewModel, SelvedexObjectFieldModel observationField, Guid? parentDynamicFieldId = null)
        {
            // The lock on the field model spans construction, setup and registration and is
            // released on return.
            using (new PropertyChangedLocker(observationField, blockOnlyChangeState: false))
            {
                IFormFieldControl formFieldControl = null;

                switch (observationField.FormFieldDefinition.FieldType)
                {
                    case FormFieldType.Photo:
                        formFieldControl = new UnitPhotoFormControl(viewModel, observationField, parentDynamicFieldId);
                        break;

                    case FormFieldType.NestedPdf:
                        formFieldControl = new UnitNestedPdfViewer(viewModel, observationField);
                        break;

                    case FormFieldType.Pdf:
                        formFieldControl = new UnitPdfMiniaturePanel(viewModel, observationField);
                        break;

                    case FormFieldType.Voice:
                        formFieldControl = new UnitVoiceRecorder(viewModel, observationField);
                        break;

                    case FormFieldType.Signature:
                        formFieldControl = new UnitSignatureFormControl(viewModel, observationField);
                        break;

                    case FormFieldType.Text:
                        formFieldControl = new UnitEntry(viewModel, observationField);
                        break;

                    case FormFieldType.Numeric:
                        formFieldControl = new UnitNumericTextBox(viewModel, observationField);
                        break;

                    case FormFieldType.Segment:
                        formFieldControl = new UnitSegmentedControl(viewModel, observationField);
                        break;

                    case FormFieldType.PriorityControl:
                        formFieldControl = new UnitPriorityControl(viewModel, observationField);
                        break;

                    case FormFieldType.WorkflowBar:
                        formFieldControl = new UnitWorkflowBar(viewModel, observationField);
                        break;

                    case FormFieldType.Picker:
                        formFieldControl = new UnitPicker(viewModel, observationField);
                        break;

                    case FormFieldType.TreeView:
                        formFieldControl = new UnitTreeViewControl(viewModel, observationField);
                        break;

                    case FormFieldType.Checkbox:
                    case FormFieldType.TreeViewCheckbox:
                        formFieldControl = new UnitCheckbox(viewModel, observationField);
                        break;

                    case FormFieldType.DateTime:
                        formFieldControl = new UnitTimePicker(viewModel, observationField);
                        break;

                    case FormFieldType.HeaderLabel:
                    case FormFieldType.HeaderLabel2:
                        // Both header types share one label control, which is told which of the
                        // two it renders.
                        formFieldControl = new UnitLabel(viewModel, observationField) { FieldType = observationField.FormFieldDefinition.FieldType };
                        break;

                    case FormFieldType.Date:
                        formFieldControl = new UnitDatePicker(viewModel, observationField);
                        break;

                    case FormFieldType.Group:
                        formFieldControl = new UnitGroup(viewModel, observationField);
                        break;

                    case FormFieldType.Expander:
                        formFieldControl = new UnitExpanderControl(viewModel, observationField);
                        break;

                    case FormFieldType.AxisPicker:
                        formFieldControl = new UnitAxisPicker(viewModel, observationField);
                        break;

                    case FormFieldType.Bezugspunkt:
                        formFieldControl = new UnitBezugspunkt(viewModel, observationField);
                        break;

                    case FormFieldType.MapCoordinates:
                        formFieldControl = new MapCoordinatesControl(viewModel, observationField);
                        break;

                    case FormFieldType.MapWKT:
                        formFieldControl = new MapWktControl(viewModel, observationField);
                        break;

                    case FormFieldType.ChildrenForm:
                        formFieldControl = new UnitChildrenForms(viewModel, observationField);
                        break;

                    case FormFieldType.ParentForm:
                        formFieldControl = new UnitParentForm(viewModel, observationField);
                        break;

                    case FormFieldType.NestedForm:
                        formFieldControl = new UnitNestedForm(viewModel, observationField);
                        break;

                    case FormFieldType.Button:
                        formFieldControl = new UnitButton(viewModel, observationField);
                        break;

                    case FormFieldType.ComboBox:
                        formFieldControl = new UnitComboBox(viewModel, observationField);
                        break;

                    default:
                        formFieldControl = new UnitEntry(viewModel, observationField);
                        break;
                }
                // Every control built here must derive from Layout, View and BindableObject, given
                // the casts in this method and its callers.
                FillExtraParameters(formFieldControl, observationField.FormFieldDefinition);

                ((View)formFieldControl).SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible"));

                // Registration ties the control to its field model for the form-wide coordinator.
                FormFieldsCoordinator.Instance.Register(formFieldControl, observationField);

                return formFieldControl;
            }
        }

        /// <summary>
        /// Sets the control's margin. A "margin" extra parameter wins; otherwise nested forms get
        /// no margin and other fields get Thickness(2, 5), that is 2 left and right, 5 top and
        /// bottom.
        /// </summary>
        private void FillExtraParameters(IFormFieldControl fieldControl, FormFieldDefinitionModel formFieldDefinition)
        {
            Thickness? margin = formFieldDefinition.ExtraParameter.GetParameterThicknessValue("margin");
            if (margin != null)
            {
                ((Layout)fieldControl).Margin = (Thickness)margin;
            }
            else
            {
                ((Layout)fieldControl).Margin = (formFieldDefinition.FieldType == FormFieldType.NestedForm) ? new Thickness(0) : new Thickness(2, 5);
            }
        }

        /// <summary>
        /// Builds one container for a group of dynamic fields sharing a definition. Each instance
        /// in the group becomes one expander holding nested containers for its inner groups (built
        /// recursively) and controls for its standard fields. Layouts are looked up in the
        /// container's own tab with Single, so a missing entry throws here, unlike the top-level
        /// lookup.
        /// </summary>
        private DynamicFieldsContainer CreateDynamicFieldsContainer(List<DynamicFieldModel> dynamicFields, FormViewModel formViewModel, 
            LayoutFieldModel fieldLayout)
        {
            DynamicFieldsContainer dynamicFieldsContainer = new DynamicFieldsContainer(formViewModel)
            {
                TabId       = fieldLayout.LayoutTabId,
                FieldLayout = fieldLayout,
                Margin      = new Thickness(2, 5)
            };
            dynamicFieldsContainer.FillGridAttributes(fieldLayout);

            // Rendering is bracketed by BeginRendering and CloseRendering; all expanders are added
            // between the two calls.
            dynamicFieldsContainer.BeginRendering();

            foreach (DynamicFieldModel dynamicField in dynamicFields)
            {
                List<IFormFieldControl> generatedControls = new List<IFormFieldControl>();

                // Rebuild nested groups for this dynamicField
                foreach (IGrouping<Guid, DynamicFieldModel> innerGroup in dynamicField.DynamicFields.GroupBy(df => df.FieldDefinitionId))
                {
                    // Inner dynamic fields are grouped by definition the same way as at top level,
                    // one nested container per group.
                    Guid innerFieldDefinitionId = innerGroup.Key;

                    LayoutFieldModel innerFieldLayout = formViewModel.Source.FormDefinition.Layout.TabsLayout.Single(t => t.Id == fieldLayout.LayoutTabId).FieldsLayout
                        .Single(fl => fl.FormFieldDefinitionId == innerFieldDefinitionId);

                    DynamicFieldsContainer dynCont = CreateDynamicFieldsContainer(innerGroup.ToList(), formViewModel, innerFieldLayout);

                    generatedControls.Add(dynCont);
                }

                // Rebuild standard controls inside dynamicField
                foreach (SelvedexObjectFieldModel field in dynamicField.StandardFields)
                {
                    // Passing the instance id lets photo controls know which dynamic field
                    // instance they belong to.
                    IFormFieldControl fieldControl = CreateFormFieldControl(formViewModel, field, dynamicField.Id);

                    fieldControl.TabId = fieldLayout.LayoutTabId;
                    // Standard fields take their grid position from the layout of the tab the
                    // container sits in.
                    fieldControl.FieldLayout = formViewModel.Source.FormDefinition.Layout.TabsLayout.Single(t => t.Id == fieldLayout.LayoutTabId).FieldsLayout
                        .Single(fl => fl.FormFieldDefinitionId == field.FormFieldDefinitionId);

                    ((BindableObject)fieldControl).FillGridAttributes(fieldControl.FieldLayout);

                    generatedControls.Add(fieldControl);
                }

                // Only add dynamicField grid if its children generated some controls.
                if (generatedControls.Count > 0)
                {
                    // The expander must be created before controls are added, since they go into
                    // the current, most recently added expander. An instance with no inner groups
                    // and no standard fields gets no expander.
                    dynamicFieldsContainer.AddNewExpander(dynamicField, formViewModel);
                    dynamicFieldsContainer.AddToCurrentExpander(generatedControls);
                }
            }

            dynamicFieldsContainer.CloseRendering();

            return dynamicFieldsContainer;
        }
    }
}
