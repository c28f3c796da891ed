// Stands in for Syncfusion's SfNumericTextBox: a Xamarin.Forms numeric entry bound through Value
// (two-way). Typed text becomes the Value when the entry loses focus or completes: rounded to
// MaximumNumberDecimalDigits and brought between Minimum and Maximum (empty text gives null when
// AllowNull, else 0); a value set by code or binding is shown as it is, so showing a stored value
// never changes it. The Value is shown with FormatString while the entry is not focused. Every
// change of Value raises ValueChanged.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Syncfusion.SfNumericTextBox.XForms
{
    /// <summary>
    /// These arguments carry nothing in this stub, so a handler must read Value from the sender.
    /// Syncfusion's ValueEventArgs instead exposes the new Value.
    /// </summary>
    public class ValueEventArgs : EventArgs
    {
    }

    public class SfNumericTextBox : ContentView
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(object), typeof(SfNumericTextBox), null,
            BindingMode.TwoWay, propertyChanged: OnValueChanged);
        public static readonly BindableProperty MinimumProperty = Create(nameof(Minimum), typeof(object), null);
        public static readonly BindableProperty MaximumProperty = Create(nameof(Maximum), typeof(object), null);
        public static readonly BindableProperty AllowNullProperty = Create(nameof(AllowNull), typeof(bool), false);
        public static readonly BindableProperty TextAlignmentProperty = Create(nameof(TextAlignment), typeof(TextAlignment), TextAlignment.Start);
        public static readonly BindableProperty SelectAllOnFocusProperty = Create(nameof(SelectAllOnFocus), typeof(bool), false);
        public static readonly BindableProperty MaximumNumberDecimalDigitsProperty = Create(nameof(MaximumNumberDecimalDigits), typeof(int), 2);
        public static readonly BindableProperty FormatStringProperty = Create(nameof(FormatString), typeof(string), null);
        public static readonly BindableProperty TextColorProperty = Create(nameof(TextColor), typeof(Color), Color.Default);
        public static readonly BindableProperty IsReadOnlyProperty = Create(nameof(IsReadOnly), typeof(bool), false);

        private readonly Entry _entry = new Entry { Keyboard = Keyboard.Numeric };

        public event EventHandler<ValueEventArgs> ValueChanged;

        public SfNumericTextBox()
        {
            _entry.Focused += (sender, e) =>
            {
                _entry.Text = ToText(Value, null);
                if (SelectAllOnFocus)
                {
                    _entry.CursorPosition = 0;
                    _entry.SelectionLength = _entry.Text?.Length ?? 0;
                }
            };
            // Value is updated only when the entry loses focus or completes. Syncfusion can also
            // update it on every keystroke through its ValueChangeMode setting, which this stub
            // lacks.
            _entry.Unfocused += (sender, e) => Commit();
            _entry.Completed += (sender, e) => Commit();
            Content = _entry;
            Refresh();
        }

        public object Value { get => GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public object Minimum { get => GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public object Maximum { get => GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public bool AllowNull { get => (bool)GetValue(AllowNullProperty); set => SetValue(AllowNullProperty, value); }
        public TextAlignment TextAlignment { get => (TextAlignment)GetValue(TextAlignmentProperty); set => SetValue(TextAlignmentProperty, value); }
        public bool SelectAllOnFocus { get => (bool)GetValue(SelectAllOnFocusProperty); set => SetValue(SelectAllOnFocusProperty, value); }
        public int MaximumNumberDecimalDigits { get => (int)GetValue(MaximumNumberDecimalDigitsProperty); set => SetValue(MaximumNumberDecimalDigitsProperty, value); }
        public string FormatString { get => (string)GetValue(FormatStringProperty); set => SetValue(FormatStringProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }

        private static BindableProperty Create(string name, Type type, object defaultValue) =>
            BindableProperty.Create(name, type, typeof(SfNumericTextBox), defaultValue,
                propertyChanged: (bindable, oldValue, newValue) => ((SfNumericTextBox)bindable).Refresh());

        private static void OnValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var numericTextBox = (SfNumericTextBox)bindable;
            numericTextBox.Refresh();
            numericTextBox.ValueChanged?.Invoke(numericTextBox, new ValueEventArgs());
        }

        private decimal InRange(decimal number)
        {
            decimal? minimum = ToNumber(Minimum);
            decimal? maximum = ToNumber(Maximum);
            if (minimum != null && number < minimum)
                return minimum.Value;
            if (maximum != null && number > maximum)
                return maximum.Value;
            return number;
        }

        private static decimal? ToNumber(object value)
        {
            try
            {
                return value == null ? null : Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return null;
            }
        }

        private string ToText(object value, string format)
        {
            decimal? number = ToNumber(value);
            if (number == null)
                return "";
            if (string.IsNullOrEmpty(format))
                format = MaximumNumberDecimalDigits > 0 ? "0." + new string('#', MaximumNumberDecimalDigits) : "0";
            return number.Value.ToString(format, CultureInfo.CurrentCulture);
        }

        private void Commit()
        {
            string text = _entry.Text;
            if (string.IsNullOrWhiteSpace(text))
                Value = AllowNull ? null : 0m;
            else if (decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal number))
                Value = InRange(Math.Round(number, Math.Max(0, MaximumNumberDecimalDigits), MidpointRounding.AwayFromZero));
            Refresh();
        }

        private void Refresh()
        {
            _entry.HorizontalTextAlignment = TextAlignment;
            _entry.TextColor = TextColor;
            _entry.IsReadOnly = IsReadOnly;
            if (!_entry.IsFocused)
                _entry.Text = ToText(Value, FormatString);
        }
    }
}
