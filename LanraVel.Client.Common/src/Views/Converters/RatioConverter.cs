using System;
using System.Globalization;
using Xamarin.Forms;

namespace LanraVel.Client.Common.Views.Converters
{
    /// <summary>
    /// Height of a page preview from its width and orientation ("portrait" or "landscape"), with
    /// the A-series page ratio. No width yet gives -1, the unset height.
    /// </summary>
    public class RatioConverter : IMultiValueConverter
    {
        private const double PageRatio = 297d / 210d;

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length < 2 || !(values[0] is double width) || width <= 0)
                return -1d;

            return values[1] as string == "landscape" ? width / PageRatio : width * PageRatio;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
