/*
 * Reports whether a bound value is present. The string parameter "inverse" flips every result.
 */
using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace LanraVel.Client.Common.Views.Converters
{
    public class IsNotNullToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case string stringValue:
                    return parameter as string == "inverse" ? string.IsNullOrEmpty(stringValue) : !string.IsNullOrEmpty(stringValue);
                case IList listValue:
                    // An empty list counts as absent: it gives false, or true with "inverse".
                    return parameter as string == "inverse" ? listValue.Count <= 0 : listValue.Count > 0;
                case DateTime dateTimeValue:
                    // Only years after 1 count as set, so default(DateTime) reads as absent.
                    var result = dateTimeValue.Year > 1;
                    return parameter as string == "inverse" ? !result : result;
                default:
                    return parameter as string == "inverse" ? value == null : value != null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null;
        }
    }
}
