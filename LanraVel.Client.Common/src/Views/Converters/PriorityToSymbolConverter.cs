/*
 * Maps a Priority to one of five glyphs or five colours, picked by the converter parameter; the
 * conversion runs one way only.
 */
using System;
using System.Globalization;
using LanraVel.Common.Model.Enums;
using Xamarin.Forms;

namespace LanraVel.Client.Common.Views.Converters
{
    /// <summary>
    /// Priority to its arrow glyph (Font Awesome), or to its colour when the parameter is "color".
    /// No priority gives no glyph.
    /// </summary>
    public class PriorityToSymbolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Gives null when the value is not a boxed Priority, which lands in the default
            // branches.
            var priority = value as Priority?;
            // Exact, case-sensitive match; any other parameter, including null, yields a glyph.
            if (parameter as string == "color")
            {
                switch (priority)
                {
                    case Priority.Highest: return Color.Red;
                    case Priority.High: return Color.OrangeRed;
                    case Priority.Medium: return Color.Orange;
                    case Priority.Low: return Color.YellowGreen;
                    case Priority.Lowest: return Color.Green;
                    // A null or unknown priority gives gray, so the colour always has a value.
                    default: return Color.Gray;
                }
            }

            switch (priority)
            {
                case Priority.Highest: return "\uF102";
                case Priority.High: return "\uF106";
                case Priority.Medium: return "\uF52C";
                case Priority.Low: return "\uF107";
                case Priority.Lowest: return "\uF103";
                default: return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // There is no way back from a glyph or colour to a priority.
            throw new NotSupportedException();
        }
    }
}
