/*
 * Builds Google Maps polyline options once in the constructor and adds them in AddPolylineToMap,
 * keeping the native polyline. UnitPolygon_droid also uses the three internal helpers. GetStyle
 * gives a style with defaults applied, GetStrokeWidth adds the selection increase, and GetPattern
 * turns the stroke configuration into dash items.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Unit.Common;
using Unit.Common.Model.Map.MapElements;
using Unit.Common.Model.Map.Shapes;

namespace Unit.Client.Droid.Maps.Markers
{
    /// <summary>
    /// A polyline drawn in its style's stroke colour, thickness (wider when selected) and pattern;
    /// a style without colours takes the defaults of StyleConstants.Map.
    /// </summary>
    public class UnitPolyline_droid
    {
        /// <summary>
        /// Length of every dash and gap that GetPattern builds; dots take no length.
        /// </summary>
        private const float PatternLength = 10f;

        private readonly PolylineOptions _polylineOptions = new PolylineOptions();

        public UnitPolyline_droid(UnitPolyline polyline, bool isSelected, WktStyle wktStyle, int zIndex = default)
        {
            var style = GetStyle(wktStyle);

            polyline.Geopath.ForEach(p => _polylineOptions.Add(new LatLng(p.Latitude, p.Longitude)));
            _polylineOptions
                .InvokeColor(Color.ParseColor(style.StrokeColor))
                .InvokeWidth(GetStrokeWidth(style, isSelected))
                .InvokeZIndex(zIndex)
                .InvokeClickable(true)
                .InvokePattern(GetPattern(style));
        }

        public Polyline NativePolyline { get; private set; }

        public void AddPolylineToMap(GoogleMap googleMap)
        {
            NativePolyline = googleMap.AddPolyline(_polylineOptions);
        }

        internal static WktStyle GetStyle(WktStyle wktStyle)
        {
            // A null style becomes a new WktStyle, so callers may pass null.
            var style = wktStyle?.Clone() ?? new WktStyle();
            style.ApplyDefaultValues();
            return style;
        }

        internal static float GetStrokeWidth(WktStyle style, bool isSelected)
        {
            // StrokeThickness is read with .Value, so ApplyDefaultValues must have set it. For
            // example, a thickness of 3 gives 3 when unselected and 3 plus
            // StrokeSelectionPixelsIncrease when selected.
            return style.StrokeThickness.Value + (isSelected ? StyleConstants.Map.StrokeSelectionPixelsIncrease : 0);
        }

        /// <summary>
        /// "DOT" and "DASH" are each followed by a gap, "GAP" is a gap; no items give a solid line
        /// (null).
        /// </summary>
        internal static IList<PatternItem> GetPattern(WktStyle style)
        {
            if (style.StrokeClientConfiguration == null || style.StrokeClientConfiguration.Count == 0)
            {
                return null;
            }

            // Items are flattened in configuration order, so DASH then DOT gives Dash(10),
            // Gap(10), Dot, Gap(10).
            return style.StrokeClientConfiguration.SelectMany(item =>
            {
                // Matching ignores case, so "dash" also works. A null Type or an unknown name adds
                // no items.
                switch (item.Type?.ToUpperInvariant())
                {
                    case "DOT":
                        return new PatternItem[] { new Dot(), new Gap(PatternLength) };
                    case "DASH":
                        return new PatternItem[] { new Dash(PatternLength), new Gap(PatternLength) };
                    case "GAP":
                        return new PatternItem[] { new Gap(PatternLength) };
                    default:
                        return new PatternItem[0];
                }
            }).ToList();
        }
    }
}
