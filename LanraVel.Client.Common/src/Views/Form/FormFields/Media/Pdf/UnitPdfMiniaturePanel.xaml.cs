/*
 * Shows one thumbnail item per PDF value of a form field in a vertical stack, and opens a
 * full-screen viewer when one is tapped. The constructor stores the field as Source and binding
 * context, then builds the items; OnSetPdfChanged rebuilds them for its own field. The path and
 * start-page choice is repeated in OpenPdf and ActualizeDatas, so the two must change together.
 */
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Tools;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Form.FormFields.Media.Pdf
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnitPdfMiniaturePanel
    {
        private readonly bool _isSmartMode;

        public UnitPdfMiniaturePanel(FormViewModel viewModel, SelvedexObjectFieldModel field) : base(viewModel)
        {
            InitializeComponent();

            Source = field;
            BindingContext = Source;

            // With a null field the panel stays empty and unlabelled, and _isSmartMode keeps its
            // default of false.
            if (Source == null) return;

            BindToViewModel();

            Lbl.Text = Source.FormFieldDefinition.GetName(viewModel.CodeLanguage);

            // Fields with a formula resolve files at form-definition level and take each value's
            // own page. Other fields use a field-level path and one shared page from
            // ExtraParameter.
            _isSmartMode = Source.FormFieldDefinition.HasFormula();

            ActualizeDatas(false);
        }

        public override async void OnAppearing()
        {
            base.OnAppearing();
            foreach (var child in StackDocs.Children)
                if (child is UnitPdfMiniatureItem mediaItem)
                    mediaItem.OnAppearing();
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            foreach (var child in StackDocs.Children)
            {
                if (child is UnitPdfMiniatureItem mediaItem)
                    mediaItem.OnDisappearing();
            }
        }

        private async void OpenPdf(object sender, ListItemValueModel docItemValue)
        {
            // The busy indicator is disposed only when the using block ends, after the viewer page
            // has been pushed.
            using (await HudHelper.Instance.GetBusyHud())
            {
                var fileName = docItemValue.ValueStr;
                var path = _isSmartMode
                    ? ViewModel.GetMediaFilePathFormDefinition(Source.FormFieldDefinition.FormDefinitionId, fileName)
                    : ViewModel.GetMediaFilePath(Source.FormFieldDefinition.FormDefinitionId, Source.FormFieldDefinitionId, fileName);
                // A ValueNum of 3.7 casts to page 3; a null ValueNum or a missing pageNumber
                // parameter gives page 1.
                var pageNumber = _isSmartMode
                    ? (int)(docItemValue.ValueNum ?? 1)
                    : Source.FormFieldDefinition.ExtraParameter.GetParameterIntValue("pageNumber") ?? 1;
                // -1 is used when no bookmarkId parameter exists.
                var bookmarkId = Source.FormFieldDefinition.ExtraParameter.GetParameterIntValue("bookmarkId") ?? -1;

                // The title counts from Order plus one, so Order 0 among 3 values gives "Label
                // (1/3)".
                await NavigationManager.PushAsync(new PdfViewerPage(path, pageNumber, bookmarkId)
                {
                    BackgroundColor = Color.Black,
                    Title = $"{Lbl.Text} ({docItemValue.Order + 1}/{Source.Values.Count})"
                }, false);
            }
        }

        internal void OnSetPdfChanged(Guid dataFieldId)
        {
            // Change notices for other data fields are ignored.
            if (Source.Id != dataFieldId) return;
            ActualizeDatas(true);
        }

        private void ActualizeDatas(bool isRefreshEvent)
        {
            // Clearing first keeps a refresh from duplicating items.
            StackDocs.Children.Clear();
            // Number is the item's 1-based position in Values, independent of value.Order.
            var count = 1;

            foreach (var value in Source.Values)
            {
                var fileName = value.ValueStr;

                var path = _isSmartMode
                    ? ViewModel.GetMediaFilePathFormDefinition(Source.FormFieldDefinition.FormDefinitionId, fileName)
                    : ViewModel.GetMediaFilePath(Source.FormFieldDefinition.FormDefinitionId, Source.FormFieldDefinitionId, fileName);
                var pageNumber = _isSmartMode
                    ? (int)(value.ValueNum ?? 1)
                    : Source.FormFieldDefinition.ExtraParameter.GetParameterIntValue("pageNumber") ?? 1;

                var unitPdfDocItem = new UnitPdfMiniatureItem(value, path, pageNumber, isRefreshEvent)
                {
                    Number = count.ToString(),
                    ItemTapped = OpenPdf
                };

                StackDocs.Children.Add(unitPdfDocItem);

                count++;
            }
        }
    }
}
