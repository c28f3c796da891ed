/*
 * Builds the Google Maps options for one polygon in the constructor and adds them to a map in
 * AddPolygonToMap, which also keeps the returned native polygon. The style, stroke width and
 * pattern come from UnitPolyline_droid's helpers, so polygons and polylines share the same
 * defaults and selection widening.
 */
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Unit.Common.Model.Map.MapElements;
using Unit.Common.Model.Map.Shapes;

namespace Unit.Client.Droid.Maps.Markers
{
    /// <summary>
    /// A polygon drawn in its style's stroke and fill colours, stroke thickness (wider when
    /// selected) and stroke pattern, as UnitPolyline_droid draws its line.
    /// </summary>
    public class UnitPolygon_droid
    {
        private readonly PolygonOptions _polygonOptions = new PolygonOptions();

        public UnitPolygon_droid(UnitPolygon polygon, bool isSelected, WktStyle wktStyle, int zIndex = default)
        {
            // The code below relies on this step, since it parses StrokeColor and FillColor and
            // reads StrokeThickness.Value with no null checks.
            var style = UnitPolyline_droid.GetStyle(wktStyle);

            polygon.Geopath.ForEach(p => _polygonOptions.Add(new LatLng(p.Latitude, p.Longitude)));
            _polygonOptions
                .InvokeStrokeColor(Color.ParseColor(style.StrokeColor))
                .InvokeFillColor(Color.ParseColor(style.FillColor))
                .InvokeStrokeWidth(UnitPolyline_droid.GetStrokeWidth(style, isSelected))
                .InvokeZIndex(zIndex)
                .InvokeClickable(true)
                .InvokeStrokePattern(UnitPolyline_droid.GetPattern(style));
        }

        public Polygon NativePolygon { get; private set; }

        public void AddPolygonToMap(GoogleMap googleMap)
        {
            NativePolygon = googleMap.AddPolygon(_polygonOptions);
        }
    }
}
