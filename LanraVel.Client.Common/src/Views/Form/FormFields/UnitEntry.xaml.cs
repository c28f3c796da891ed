/*
 * Renders one form field as a labelled text input bound to the field model. The constructor picks
 * a single-line or multi-line input, applies optional colors from ExtraParameters, and shows a
 * history value when there is one. Changes to the enabled state restyle both inputs and make them
 * read-only, and the history panel can copy its value to the clipboard.
 */
using System;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Model.FormData;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Form.FormFields
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnitEntry
    {
        public UnitEntry()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The field model becomes both Source and the binding context, so XAML bindings resolve
        /// against the field itself.
        /// </summary>
        public UnitEntry(FormViewModel viewModel, SelvedexObjectFieldModel field)
            : base(viewModel)
        {
            InitializeComponent();

            Source = field;

            BindingContext = Source;

            // Without a field definition the constructor skips the label, colors, view model
            // binding and input selection.
            if (Source?.FormFieldDefinition is null)
                return;

            Lbl.Text = Source.FormFieldDefinition.GetName(viewModel.CodeLanguage);
            // The label is hidden when the definition has no name for the current language.
            Lbl.IsVisible = !string.IsNullOrEmpty(Lbl.Text);

            if (!string.IsNullOrEmpty(ExtraParameters.TextColor))
            {
                EntrySingle.TextColor = Color.FromHex(ExtraParameters.TextColor);
                EntryMulti.TextColor = Color.FromHex(ExtraParameters.TextColor);
            }

            if (!string.IsNullOrEmpty(ExtraParameters.BackgroundColor))
            {
                InputSingle.BackgroundColor = Color.FromHex(ExtraParameters.BackgroundColor);
                InputMulti.BackgroundColor = Color.FromHex(ExtraParameters.BackgroundColor);
            }

            if (!string.IsNullOrEmpty(ExtraParameters.TextColor))
            {
                EntrySingle.TextColor = Color.FromHex(ExtraParameters.TextColor);
                EntryMulti.TextColor = Color.FromHex(ExtraParameters.TextColor);
            }

            BindToViewModel();

            // Exactly one input is shown; a null or false multi-line flag selects the single-line
            // input.
            InputMulti.IsVisible = (Source.FormFieldDefinition?.TextIsMultilines == true);
            InputSingle.IsVisible = !InputMulti.IsVisible;

            // The history panel stays hidden unless the history value is non-empty.
            if (!string.IsNullOrEmpty(field.History?.ValueStr))
            {
                History.IsVisible = true;
                LblHistory.Text = field.History.ValueStr;
            }
        }

        /// <summary>
        /// Both inputs are restyled together because either one may be the visible input.
        /// </summary>
        protected override void OnIsEnabledChanged(bool value)
        {
            base.OnIsEnabledChanged(value);

            InputSingle.ContainerBackgroundColor = value ? Color.White : SelvedexColors.DisabledBackgroundColor;
            InputMulti.ContainerBackgroundColor = value ? Color.White : SelvedexColors.DisabledBackgroundColor;

            InputSingle.UnfocusedColor = value ? SelvedexColors.BaseTextColor : Color.Transparent;
            InputMulti.UnfocusedColor = value ? SelvedexColors.BaseTextColor : Color.Transparent;

            EntryMulti.IsReadOnly = !value;
            EntrySingle.IsReadOnly = !value;
        }

        /// <summary>
        /// The success message appears only after the clipboard write has finished.
        /// </summary>
        private async void CopyHistory(object sender, EventArgs e)
        {
            await Clipboard.SetTextAsync(LblHistory.Text);
            await HudHelper.Instance.DisplaySuccess(ResStrings.Clipboard_Copied_Msg);
        }
    }
}
