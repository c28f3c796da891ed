/*
 * Shows a modal page where the user draws a signature for one form field, over a background tiled
 * with a watermark naming the field's object and its creation offset. The constructor sets up the
 * view model, field and watermark, OnAppearing renders the background, and Save exports the pad as
 * PNG, hands it to the view model and closes the page.
 */
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Common.Model.FormData;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Form
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignatureRecorderPage : SelvedexBasePage
    {
        private readonly FormViewModel _viewModel;
        public SelvedexObjectFieldModel ObservationField { get; set; }

        public SignatureRecorderPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the XAML, including SignaturePadViewControl,
        /// is loaded before it is configured.
        /// </summary>
        public SignatureRecorderPage(FormViewModel viewModel, SelvedexObjectFieldModel observationField) : this()
        {
            _viewModel = viewModel;
            ObservationField = observationField;
            Title = observationField.FormFieldDefinition.GetName(viewModel.CodeLanguage);
            SignaturePadViewControl.BackgroundImageView.Margin = 0;
            SignaturePadViewControl.BackgroundImageView.HorizontalOptions = LayoutOptions.Fill;
            SignaturePadViewControl.ClearText = string.Empty;
            var observation = ObservationField.SelvedexObject;
            // OnAppearing reads this watermark to render the background, so it must be set first.
            SignaturePadViewControl.Watermark = $" {observation.Name} - {observation.CreateDateOffset} ";
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Uses the page's Width and Height at the time it appears, so the tiled background
            // matches that size.
            SignaturePadViewControl.BackgroundImageView.WidthRequest = Width;
            SignaturePadViewControl.BackgroundImageView.HeightRequest = Height;
            SignaturePadViewControl.BackgroundImageView.Aspect = Aspect.AspectFill;
            SignaturePadViewControl.BackgroundImageView.Source =
                ImageSource.FromStream(() => SkiaSharpHelper.GetRepeatedWatermarkBackground(SignaturePadViewControl.Watermark, (int)Height, (int)Width));
        }


        private async void CancelClicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        private async void SaveClicked(object sender, EventArgs e)
        {
            await TaskHelper.RunSafe(async () =>
            {
                // The stream is disposed only when the lambda ends, after SaveMedia and the pop.
                using var signatureStream = await SignaturePadViewControl.GetImageStreamAsync(SignaturePad.Forms.SignatureImageFormat.Png);
                await _viewModel.SaveMedia(ObservationField, signatureStream);
                // If export or save throws, this pop is skipped and the page stays open.
                await Navigation.PopModalAsync();
            }, true);
        }
    }
}
