/*
 * Connects a form field's date-time value to a time picker in both directions. The bound value
 * flows through NullableDate into UpdateDate, which shows its time of day or dims the picker when
 * the value is null. Going the other way, each picker Time change builds a full date-time and
 * writes it back to NullableDate. The constructor reads an optional format, binds to the field,
 * and sets up the label, and Dispose detaches the picker handlers.
 */
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Tools;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Form.FormFields
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnitTimePicker : Base.FormFieldControlBase
    {
        /// <summary>
        /// Set only when the value is null, so a non-null value here means the picker was dimmed
        /// and its opacity must be restored.
        /// </summary>
        private string _format;

        /// <summary>
        /// Two-way, so picker edits written here reach the field's ValueDtOffset, and every change
        /// runs UpdateDate.
        /// </summary>
        public static readonly BindableProperty NullableDateProperty =
            BindableProperty.Create("NullableDate", typeof(DateTimeOffset?),
            typeof(UnitTimePicker), default(DateTimeOffset?), BindingMode.TwoWay, null,
            OnNullableDateChanged);

        public DateTimeOffset? NullableDate
        {
            get { return (DateTimeOffset?)GetValue(NullableDateProperty); }
            set { SetValue(NullableDateProperty, value); }
        }

        static void OnNullableDateChanged(BindableObject bindableObject, object oldvalue, object newvalue)
        {
            UnitTimePicker UnitTimePicker = (UnitTimePicker)bindableObject;
            UnitTimePicker.UpdateDate();
        }

        void UpdateDate()
        {
            if (NullableDate != null)
            {
                if (_format != null)
                    TmPicker.Opacity = 1;

                DateTimeOffset value = NullableDate.Value;
                // Only hour, minute and second are shown. The bound value's date and offset are
                // dropped.
                TmPicker.Time = new TimeSpan(value.Hour, value.Minute, value.Second);
            }
            else
            {
                _format = TmPicker.Format;
                // A null value is shown as a faded picker, not an empty one.
                TmPicker.Opacity = 0.25;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            UpdateDate();
        }

        protected void OnTmPickerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Time")
            {
                // The result uses today's date and the local offset, so a picker time of 14:30:00
                // becomes today at 14:30:00 local.
                DateTimeOffset now = DateTimeOffset.Now;
                DateTimeOffset ReturnVal = new DateTimeOffset(now.Year, now.Month, now.Day,
                    TmPicker.Time.Hours, TmPicker.Time.Minutes, TmPicker.Time.Seconds, now.Offset);
                NullableDate = ReturnVal;
            }
        }
        private void OnTmPickerFocused(object sender, FocusEventArgs e)
        {
            // When the value is empty, the picker starts at the current time. A changed Time then
            // writes that time back through the handler above.
            if (NullableDate == null)
            {
                DateTimeOffset now = DateTimeOffset.Now;
                TmPicker.Time = new TimeSpan(now.Hour, now.Minute, now.Second);
            }
        }

        public UnitTimePicker(FormViewModel viewModel, SelvedexObjectFieldModel field) : base(viewModel)
        {
            InitializeComponent();

            Source = field;
            BindingContext = Source;

            TmPicker.PropertyChanged += OnTmPickerPropertyChanged;
            TmPicker.Focused += OnTmPickerFocused;

            // Falls back to "HH:mm" when the field definition has no "format" parameter.
            var format = ExtraParameterHelper.GetParameterStringValue(Source.FormFieldDefinition.ExtraParameter, "format");
            if (format is null)
                TmPicker.Format = "HH:mm";
            else
                TmPicker.Format = format;

            // Binding comes after the format is set, so if the first value is null, UpdateDate
            // saves the final format.
            SetBinding(NullableDateProperty, new Binding("ValueDtOffset"));

            if (Source == null)
            {
                return;
            }

            BindToViewModel();

            Lbl.Text = Source.FormFieldDefinition.GetName(viewModel.CodeLanguage);
            Lbl.IsVisible = !string.IsNullOrEmpty(Lbl.Text);
        }

        /// <summary>
        /// Unhooks both picker handlers that the constructor attached.
        /// </summary>
        public override void Dispose()
        {
            if (TmPicker != null)
            {
                TmPicker.PropertyChanged -= OnTmPickerPropertyChanged;
                TmPicker.Focused -= OnTmPickerFocused;
            }

            base.Dispose();
        }

        protected override void OnIsEnabledChanged(bool value)
        {
            base.OnIsEnabledChanged(value);
            SfInput.ContainerBackgroundColor = value ? Color.White : SelvedexColors.DisabledBackgroundColor;
            SfInput.UnfocusedColor = value ? SelvedexColors.BaseTextColor : Color.Transparent;

            TmPicker.IsEnabled = value;
        }
    }
}
