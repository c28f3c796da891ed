/*
 * Holds the map drawing defaults: the stroke and fill colours as hex strings, the stroke
 * thicknesses for report and app rendering, and the amount added to a stroke on selection.
 */
namespace Unit.Common
{
    public class StyleConstants
    {
        public class Map
        {
            public const string DefaultStrokeColor = "#FF324E8F";
            public const string DefaultFillColor = "#507C8CFF";
            public const float ReportDefaultStrokeThickness = 5f;
            public const float AppDefaultStrokeThickness = 2f;
            public const float StrokeSelectionPixelsIncrease = 3f;
        }
    }
}
