using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Unit.Common.Model.Map.MapElements;

namespace Unit.Client.Droid.Maps.Markers
{
    /// <summary>
    /// The pin of a shape that has no polygons or polylines, at the shape's position; a selected
    /// shape gets an azure pin instead of a red one.
    /// </summary>
    public class SummaryMarker
    {
        private readonly MarkerOptions _markerOptions;

        public SummaryMarker(IMapShape mapShape, bool isSelected)
        {
            _markerOptions = new MarkerOptions()
                .SetPosition(new LatLng(mapShape.Latitude, mapShape.Longitude))
                .SetTitle(mapShape.Name)
                .SetIcon(BitmapDescriptorFactory.DefaultMarker(isSelected ? BitmapDescriptorFactory.HueAzure : BitmapDescriptorFactory.HueRed))
                .InvokeZIndex(mapShape.ZIndex);
        }

        public Marker NativeMarker { get; private set; }

        public string Id => NativeMarker?.Id;

        public void AddMarkerToMap(GoogleMap googleMap)
        {
            NativeMarker = googleMap.AddMarker(_markerOptions);
        }
    }
}
