/*
 * Returns the configurable TrueValue or FalseValue for a bool binding value, and null for anything
 * that is not a bool.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace LanraVel.Client.Common.Views.Converters
{
    public class BooleanToObjectConverter : IValueConverter
    {
        public object TrueValue { get; set; }
        public object FalseValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is bool))
            {
                return null;
            }

            return (bool) value ? TrueValue : FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string stringValue))
            {
                return false;
            }

            // Only a string converts back: the result is true when it equals TrueValue, so
            // TrueValue must itself be an equal string for a true result.
            return stringValue.Equals(TrueValue);
        }
    }
}
