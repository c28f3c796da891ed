/*
 * Shows a label and a map icon for a WKT form field, and its click handler opens a modal map
 * editor. The constructor binds the field model, labels it in the view model's language and
 * applies an optional height. Icon opacity is refreshed on every enabled-state change.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Client.Common.Views.Form.FormFields.Base;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Tools;
using LanraVel.Client.Common.Models.Map.WktEdition;
using LanraVel.Client.Common.Views.Map;

namespace LanraVel.Client.Common.Views.Form.FormFields.Map
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapWktControl : FormFieldControlBase
    {
        public MapWktControl(FormViewModel viewModel, SelvedexObjectFieldModel field) : base(viewModel)
        {

            InitializeComponent();
            Source = field;

            BindingContext = Source;
            // A null field skips the label, bindings and height setup.
            if (Source == null) return;

            Lbl.Text = Source.FormFieldDefinition.GetName(viewModel.CodeLanguage);
            Lbl.IsVisible = !string.IsNullOrEmpty(Lbl.Text);

            BindToViewModel();
            RefreshReadOnlyStyle();

            // Without a "height" parameter the icon keeps its XAML height.
            var height = ExtraParameterHelper.GetParameterIntValue(Source.FormFieldDefinition.ExtraParameter, "height");

            if (height.HasValue)
                MapIcon.HeightRequest = height.Value;

        }



        private async void GetWktOnMapClicked(object sender, System.EventArgs e)
        {
            // This returns only when the control is both disabled and empty, so a disabled field
            // with a value still opens the editor.
            if (!IsEnabled && !Source.HasValue) return;

            WktEditionInput wktEditionInput = await ViewModel.GetMapWktParams(Source);

            await Navigation.PushModalAsync(new MapWktEditorPage(wktEditionInput));


        }

        private void RefreshReadOnlyStyle()
        {
            // The icon is dimmed to 0.66 in exactly the case the click guard rejects.
            this.MapIcon.Opacity = this.Source.HasValue || this.IsEnabled ? 1 : .66;
        }

        protected override void OnIsEnabledChanged(bool value)
        {
            base.OnIsEnabledChanged(value);
            RefreshReadOnlyStyle();
        }
    }
}
