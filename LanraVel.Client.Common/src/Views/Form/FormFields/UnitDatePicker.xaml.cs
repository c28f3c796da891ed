/*
 * A Xamarin.Forms form field that edits a nullable DateTimeOffset, bound to the field model's
 * ValueDtOffset, with a switch that marks the date as a fixed unknown value. NullableDate drives
 * the switch and the picker's display through UpdateDate. Picker date changes, loss of focus and
 * switch toggles write back into NullableDate. A guard flag keeps the switch handler from acting
 * on toggles made by UpdateDate.
 */
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Client.Common.Views.Form.FormFields.Base;
using LanraVel.Common;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Tools;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Form.FormFields
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnitDatePicker : FormFieldControlBase
    {
        /// <summary>
        /// Set while code changes the switch itself, so IsUnknownSwtToggled ignores that Toggled
        /// event instead of writing NullableDate again.
        /// </summary>
        private bool _isUnkownSwtToggling;

        public static BindableProperty NullableDateProperty =
            BindableProperty.Create(nameof(NullableDate), typeof(DateTimeOffset?), typeof(UnitDatePicker), propertyChanged: OnNullableDateChanged, defaultBindingMode: BindingMode.TwoWay);

        public DateTimeOffset? NullableDate
        {
            get { return (DateTimeOffset?)GetValue(NullableDateProperty); }
            set { SetValue(NullableDateProperty, value); }
        }

        static void OnNullableDateChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            (bindable as UnitDatePicker).UpdateDate();
        }

        void UpdateDate()
        {
            _isUnkownSwtToggling = true;
            // The switch is on only when the date equals the unknown sentinel; a null date
            // compares as not equal, so it leaves the switch off.
            IsUnknownSwt.IsToggled = NullableDate?.CompareTo(LanraVel.Common.Constants.UnknownValues.UnknownDateTimeOffset) == 0;
            _isUnkownSwtToggling = false;

            if (NullableDate == null || NullableDate == LanraVel.Common.Constants.UnknownValues.UnknownDateTimeOffset)
            {
                // With no date or the unknown sentinel, the picker keeps its previous Date but
                // hides it with transparent text, so the field looks blank.
                DtPicker.TextColor = Color.Transparent;
                return;
            }

            DtPicker.TextColor = Color.FromHex("#1d3557");
            // Only the calendar day reaches the picker; the time of day and the offset are
            // dropped.
            DtPicker.Date = new DateTime(NullableDate.Value.Year, NullableDate.Value.Month, NullableDate.Value.Day);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            UpdateDate();
        }

        protected void OnDtPickerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DtPicker.Date))
            {
                // NullableDate is two-way, so this pushes the picker's date into the bound
                // ValueDtOffset and runs UpdateDate again.
                NullableDate = DtPicker.Date;
            }
        }

        void OnDtPickerUnfocused(object sender, FocusEventArgs e)
        {
            if (!this.IsEnabled)
            {
                return;
            }

            // While the switch marks the date unknown, leaving the picker must not overwrite the
            // sentinel with the picker's hidden date.
            if (!IsUnknownSwt.IsToggled)
            {
                NullableDate = DtPicker.Date;
            }
        }

        void OnDtPickerFocused(object sender, FocusEventArgs e)
        {
            if (!this.IsEnabled)
            {
                // A disabled control drops focus at once, so its date cannot be changed.
                DtPicker.Unfocus();
            }
        }

        public UnitDatePicker(FormViewModel viewModel, SelvedexObjectFieldModel field) : base(viewModel)
        {
            InitializeComponent();

            this.Source = field;
            this.BindingContext = Source;

            // An optional "format" extra parameter sets the display pattern; without it the picker
            // falls back to "d", the short date pattern.
            var f = ExtraParameterHelper.GetParameterStringValue(Source.FormFieldDefinition.ExtraParameter, "format");
            if (f == null)
            {
                DtPicker.Format = "d";
            }
            else
            {
                DtPicker.Format = f;
            }
            DtPicker.PropertyChanged += OnDtPickerPropertyChanged;
            DtPicker.Focused += OnDtPickerFocused;
            DtPicker.Unfocused += OnDtPickerUnfocused;
            // Binds NullableDate to ValueDtOffset on the binding context, which is the field model
            // set above.
            this.SetBinding(NullableDateProperty, new Binding("ValueDtOffset"));
            if (Source == null)
            {
                return;
            }

            this.BindToViewModel();

            Lbl.Text = Source.FormFieldDefinition.GetName(viewModel.CodeLanguage);

            // The label is hidden when the field definition has no name for the view model's
            // language.
            Lbl.IsVisible = !string.IsNullOrEmpty(Lbl.Text);
        }

        public override void Dispose()
        {
            if (DtPicker != null)
            {
                DtPicker.PropertyChanged -= OnDtPickerPropertyChanged;
                DtPicker.Unfocused -= OnDtPickerUnfocused;
            }
            base.Dispose();
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // Restores the field model as binding context each time the view appears.
            this.BindingContext = Source;
        }

        private void IsUnknownSwtToggled(object sender, ToggledEventArgs e)
        {
            if (_isUnkownSwtToggling) return;
            _isUnkownSwtToggling = true;
            // Turning the switch on stores the sentinel; turning it off clears the date to null
            // rather than restoring the picker's date.
            if (IsUnknownSwt.IsToggled)
                NullableDate = LanraVel.Common.Constants.UnknownValues.UnknownDateTimeOffset;
            else
                NullableDate = null;
            _isUnkownSwtToggling = false;
        }

        protected override void OnIsEnabledChanged(bool value)
        {
            base.OnIsEnabledChanged(value);
            // A disabled field gets a grey container and a hidden underline, and its switch is
            // disabled too.
            SfInput.ContainerBackgroundColor = value ? Color.White : SelvedexColors.DisabledBackgroundColor;
            SfInput.UnfocusedColor = value ? SelvedexColors.BaseTextColor : Color.Transparent;
            IsUnknownSwt.IsEnabled = value;
        }
    }
}
