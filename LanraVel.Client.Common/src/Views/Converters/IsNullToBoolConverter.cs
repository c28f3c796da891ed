/*
 * Four bool converters run null, empty-string and list-count tests. Their ConvertBack methods
 * repeat the Convert test on the incoming value instead of reversing it.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace LanraVel.Client.Common.Views.Converters
{
    public class IsNullToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null;
        }
    }


    public class StringIsNullEmptyToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
           // Expects null or a string; any other type makes the cast throw InvalidCastException.
           // Both null and "" give true.
           return value == null || (string)value == string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
           return value == null || (string)value == string.Empty;
        }
    }
    
    public class IsEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is System.Collections.IList collection))
            {
                return false;
            }

            // Gives true only for an IList that holds at least one element. An empty list and any
            // non-list value both give false.
            return collection.Count > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is System.Collections.IList collection))
            {
                return false;
            }

            return collection.Count > 0;
        }
    }
}
