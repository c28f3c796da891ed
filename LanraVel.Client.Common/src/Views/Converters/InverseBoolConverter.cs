/*
 * Negates a bool in both directions. In Convert, a null source counts as false, so it gives true.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace LanraVel.Client.Common.Views.Converters
{
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null
                ? true
                : !(bool) value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Here null or a non-bool makes the cast throw.
            return !((bool) value);
        }
    }
}
