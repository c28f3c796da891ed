/*
 * A numeric form field with a caption, an optional "unknown" switch and settings taken from the
 * field definition. The "unknown" state has no flag of its own: it is stored as a sentinel decimal
 * in Source.ValueNum. The switch handler writes that sentinel, and the value handler reads it back
 * to restyle the control. A shared flag stops the two handlers from feeding each other.
 */
using LanraVel.Client.Common.ViewModels.Form;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LanraVel.Client.Common.Views.Form.FormFields.Base;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Tools;
using static LanraVel.Common.Constants;
using static LanraVel.Client.Common.Resources.ResStrings;

namespace LanraVel.Client.Common.Views.Form.FormFields
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnitNumericTextBox : FormFieldControlBase
    {
        public UnitNumericTextBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// True only while ApplyUnknownStyle sets the switch, so IsUnknownSwtToggled ignores that
        /// change and does not overwrite ValueNum.
        /// </summary>
        private bool _isUpdatingUnknownCheck = false;

        public UnitNumericTextBox(FormViewModel viewModel, SelvedexObjectFieldModel field) : base(viewModel)
        {
            InitializeComponent();
            Source = field;
            BindingContext = Source;
            // With no definition, the control stays bound but keeps its XAML defaults for label,
            // bounds and switch.
            if (Source?.FormFieldDefinition is null)
                return;

            if (!string.IsNullOrEmpty(ExtraParameters.TextColor))
                TxtNumeric.TextColor = Color.FromHex(ExtraParameters.TextColor);

            if (!string.IsNullOrEmpty(ExtraParameters.BackgroundColor))
                SfInput.BackgroundColor = Color.FromHex(ExtraParameters.BackgroundColor);

            // A null result means no "format" parameter, so the control's default format string
            // stays.
            string position = ExtraParameterHelper.GetParameterStringValue(Source.FormFieldDefinition.ExtraParameter, "format");
            if(position != null)
            {
                TxtNumeric.FormatString = position;
            }
            Lbl.Text = Source.FormFieldDefinition.GetName(viewModel.CodeLanguage);
            Lbl.IsVisible = !string.IsNullOrEmpty(Lbl.Text);
            BindToViewModel();

            // A missing precision gives 0 decimal digits. The cast truncates, so 2.7 becomes 2.
            TxtNumeric.MaximumNumberDecimalDigits = (int)Source.FormFieldDefinition.NumPrecision.GetValueOrDefault();
            if (Source.FormFieldDefinition.NumMinValue.HasValue)
                TxtNumeric.Minimum = Source.FormFieldDefinition.NumMinValue;
            if (Source.FormFieldDefinition.NumMaxValue.HasValue)
                TxtNumeric.Maximum = Source.FormFieldDefinition.NumMaxValue;

            this.IsUnknownSwt.IsVisible = Source.FormFieldDefinition.HasUnknown;

            // Sets the starting state from the stored value, which may already be the sentinel.
            ApplyUnknownStyle();
        }

        private void ApplyUnknownStyle()
        {
            if (Source?.FormFieldDefinition?.HasUnknown == true)
            {
                _isUpdatingUnknownCheck = true;
                bool isUnknown = Source.ValueNum == UnknownValues.UnknownDecimal;
                this.LblUnknownLbl.IsVisible = isUnknown;
                this.TxtNumeric.IsEnabled = !isUnknown;
                // A transparent color hides the sentinel number behind the "unknown" label.
                this.TxtNumeric.TextColor = isUnknown ? Color.Transparent : Color.Black;
                this.IsUnknownSwt.IsToggled = (Source.ValueNum == UnknownValues.UnknownDecimal);
                _isUpdatingUnknownCheck = false;
            }
        }

        private void IsUnknownSwtToggled(object sender, ToggledEventArgs e)
        {
            if (Source?.FormFieldDefinition?.HasUnknown != true)
                return;

            if (_isUpdatingUnknownCheck)
                return;

            // Switching on stores the sentinel. Switching off clears the value to null rather than
            // restoring the earlier number.
            Source.ValueNum = e.Value ? (decimal?)UnknownValues.UnknownDecimal : null;
        }

        private void TxtNumeric_ValueChanged(object sender, Syncfusion.SfNumericTextBox.XForms.ValueEventArgs e)
        {
            if (Source?.FormFieldDefinition?.HasUnknown != true)
                return;

            if (_isUpdatingUnknownCheck)
                return;

            // Restyles after each edit, so typing the sentinel value by hand also turns the switch
            // on.
            ApplyUnknownStyle();
        }


        protected override void OnIsEnabledChanged(bool value)
        {
            base.OnIsEnabledChanged(value);

            // A disabled control gets a grey background and a transparent unfocused line.
            SfInput.ContainerBackgroundColor = value ? Color.White : SelvedexColors.DisabledBackgroundColor; 
            SfInput.UnfocusedColor = value ? SelvedexColors.BaseTextColor : Color.Transparent;
            TxtNumeric.IsReadOnly = !value;
            this.IsUnknownSwt.IsEnabled = value;
        }
    }
}
