/*
 * Shows a form field whose value is a set of items picked from a tree-shaped list, lists the
 * chosen items as sorted text lines, and opens a separate selection page when tapped. The
 * constructor binds the field, reads its label, list and extra parameters, then listens to the
 * field's value collection so every change to it redraws the text, and Dispose removes that
 * listener. The selection page gets the same field object. OnAppearing also redraws, which covers
 * the first display.
 */
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.FormDefinition.List;
using LanraVel.Common.Tools;
using System;
using System.Collections.Specialized;
using System.Linq;
using LanraVel.Client.Common.Domain.Manager;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Form.FormFields.List
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnitTreeViewControl
    {
        private ListModel                  _listModel;
        private UnitTreeViewSelectionPage  _treeViewPage;
        private bool                       _displaySelectedItemsPathExtraParam;
        private bool                       _expandTreeItemsExtraParam;
        private bool                       _isFilterVisibleExtraParam;

        public UnitTreeViewControl(FormViewModel viewModel, SelvedexObjectFieldModel field) :
            base(viewModel)
        {
            InitializeComponent();
            Source = field;
            InitSource();
            Source.Values.CollectionChanged += OnSourceValuesCollectionChanged;
        }

        public override void Dispose()
        {
            Source.Values.CollectionChanged -= OnSourceValuesCollectionChanged;
        }

        private void OnSourceValuesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshSelectedItemsLayout();
        }

        private void InitSource()
        {
            // The binding context is set even when Source is null, before the checks that stop the
            // setup.
            BindingContext = Source;
            if (Source == null)
            {
                return;
            }

            if (Source?.FormFieldDefinition == null)
            {
                return;
            }

            BindToViewModel();

            Lbl.Text = Source.FormFieldDefinition.GetName(ViewModel.CodeLanguage);
            Lbl.IsVisible = !string.IsNullOrEmpty(Lbl.Text);

            _listModel = Source.FormFieldDefinition.List;
            // When the field has no list, the error is shown, the label and selection text are
            // disabled, and the extra parameters are never read, so all three flags stay false.
            if (_listModel?.GetAllItemsSorted() == null)
            {
                Source.ErrorMessage = "No list defined for this field";
                Lbl.IsEnabled = false;
                SelectedItemsLayout.IsEnabled = false;
                return;
            }

            LoadExtraParams(Source.FormFieldDefinition.ExtraParameter);
        }

        private void LoadExtraParams(string extraParam)
        {
            // Path display must be switched on: a null result gives false, while the two flags
            // below fall back to true.
            _displaySelectedItemsPathExtraParam =
                extraParam.GetParameterBoolValue("displaySelectedItemPath") == true;
            _expandTreeItemsExtraParam = extraParam.GetParameterBoolValue("expandTreeItems") ?? true;
            _isFilterVisibleExtraParam = extraParam.GetParameterBoolValue("isFilterVisible") ?? true;
        }

        private async void OnTapGestureRecognizerTapped(object sender, EventArgs e)
        {
            if (IsEnabled == false)
            {
                return;
            }

            // A new page is built on each tap, so it always gets the current flags and field.
            _treeViewPage =
                new UnitTreeViewSelectionPage(_listModel, ViewModel.CodeLanguage, Source, _isFilterVisibleExtraParam, _expandTreeItemsExtraParam)
                {
                    Title = Source.FormFieldDefinition.GetName(ViewModel.CodeLanguage)
                };
            await NavigationManager.PushAsync(_treeViewPage, false);
        }

        private void RefreshSelectedItemsLayout()
        {
            // Both updates are queued to the main thread in this order, so the clear runs before
            // the new text is set, while the strings are built on the calling thread.
            Device.BeginInvokeOnMainThread(() => { SelectedItemsLayout.Text = null; });
            // Values B and A become the text "A\nB", sorted ordinally by the shown string or path.
            var selectValuesAsString = _displaySelectedItemsPathExtraParam
                ? Source.Values.Select(v => v.ListItem.ToPathString(ViewModel.CodeLanguage)).OrderBy(v => v)
                    .ToList()
                : Source.Values.Select(v => v.ListItem.ToString(ViewModel.CodeLanguage)).OrderBy(v => v).ToList();

            Device.BeginInvokeOnMainThread(() =>
            {
                SelectedItemsLayout.Text = string.Join("\n", selectValuesAsString);
            });
        }

        protected override void OnIsEnabledChanged(bool value)
        {
            base.OnIsEnabledChanged(value);
            // A disabled control uses the shared disabled background and a transparent unfocused
            // color.
            SfInput.ContainerBackgroundColor = value ? Color.White : SelvedexColors.DisabledBackgroundColor;
            SfInput.UnfocusedColor = value ? SelvedexColors.BaseTextColor : Color.Transparent;
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            RefreshSelectedItemsLayout();
        }
    }
}
