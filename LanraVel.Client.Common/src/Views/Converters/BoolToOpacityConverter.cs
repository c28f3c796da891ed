/*
 * Three converters turn a bound value into an opacity or a bool. The input can be a plain bool, a
 * string, list, date or other object tested for presence, or a nullable bool that collapses to
 * false. Only the presence converter reads its parameter, where the string "inverse" swaps the two
 * results.
 */
using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace LanraVel.Client.Common.Views.Converters
{
    public class BoolToOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
	        switch (value)
	        {
		        case bool boolValue:
			        // Returns a boxed int (1 or 0), not a double. Any non-bool value, null
			        // included, gives 0.
			        return boolValue ? 1 : 0;
		        default:
			        return 0;
	        }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null;
        }
    }

    public class IsNotNullToOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
	        bool notNull;

	        switch (value)
	        {
		        case string strValue:
			        notNull = !string.IsNullOrEmpty(strValue);
			        break;
		        case IList listValue:
			        notNull = listValue.Count > 0;
			        break;
		        case DateTime dateTimeValue:
			        // A DateTime counts as set only after year 1, so default(DateTime) counts as
			        // empty.
			        notNull = dateTimeValue.Year > 1;
			        break;
		        default:
			        notNull = value != null;
			        break;
	        }

            var inverse = parameter as string == "inverse";

            // Set values give 1 and unset values give 0.5. With "inverse" the two swap, so an
            // empty string with "inverse" gives 1. Both results are boxed doubles.
            return notNull ? inverse ? 0.5 : 1 : inverse ? 1 : 0.5;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null;
        }
    }

    public class NullableBoolToBoolConverter : IValueConverter
    {
	    /// <summary>
	    /// Returns true if value is not null and true (nullable bool ), false otherwise 
	    /// </summary>
	    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
		    value is bool boolValue && boolValue;

	    /// <summary>
	    /// Not used 
	    /// </summary>
	    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value;
    }
}
