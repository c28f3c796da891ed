/*
 * Holds the stroke and fill colours, thickness and stroke pattern of a drawn shape. Clone gives an
 * independent copy, and ApplyDefaultValues fills the gaps from StyleConstants.Map.
 */
using System.Collections.Generic;
using System.Linq;

namespace Unit.Common.Model.Map.MapElements
{
    /// <summary>
    /// Colours are #AARRGGBB strings. An empty style is completed from StyleConstants.Map by
    /// ApplyDefaultValues.
    /// </summary>
    public class WktStyle
    {
        public string StrokeColor { get; set; }
        public string FillColor { get; set; }
        public float? StrokeThickness { get; set; }
        public List<LinePatternItem> StrokeClientConfiguration { get; set; }

        public WktStyle Clone()
        {
            // The pattern items are new objects, so editing the copy's pattern leaves this style
            // unchanged; a null pattern stays null.
            return new WktStyle
            {
                StrokeColor = StrokeColor,
                FillColor = FillColor,
                StrokeThickness = StrokeThickness,
                StrokeClientConfiguration = StrokeClientConfiguration?.Select(p => new LinePatternItem { Type = p.Type }).ToList()
            };
        }

        public void ApplyDefaultValues()
        {
            if (string.IsNullOrEmpty(StrokeColor))
            {
                StrokeColor = StyleConstants.Map.DefaultStrokeColor;
            }
            if (string.IsNullOrEmpty(FillColor))
            {
                FillColor = StyleConstants.Map.DefaultFillColor;
            }
            // Only a null thickness is replaced, so 0 is kept; the pattern is never given a
            // default.
            StrokeThickness ??= StyleConstants.Map.AppDefaultStrokeThickness;
        }
    }
}
