/*
 * Wraps one drawing pin as a Google Maps marker. The constructor only records the pin and the
 * selection state, AddMarker creates the native marker from them, and SetSelected keeps the flag
 * and the icon in step. NativeMarker and Id stay null until AddMarker runs.
 */
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Unit.Client.Common.Map.Control.Pin;

namespace Unit.Client.Droid.Maps.Markers
{
    /// <summary>
    /// The handle of one vertex being drawn or edited, centred on the pin's position; the selected
    /// vertex is yellow, the others orange.
    /// </summary>
    public class DrawingPointMarker
    {
        public DrawingPointMarker(DrawingPin crossPin, bool isSelected)
        {
            CrossPin = crossPin;
            IsSelected = isSelected;
        }

        public DrawingPin CrossPin { get; }

        public bool IsSelected { get; private set; }

        public Marker NativeMarker { get; private set; }

        public string Id => NativeMarker?.Id;

        public void AddMarker(GoogleMap googleMap)
        {
            NativeMarker = googleMap.AddMarker(new MarkerOptions()
                .SetPosition(new LatLng(CrossPin.Position.Latitude, CrossPin.Position.Longitude))
                .SetIcon(GetIcon(IsSelected))
                .Anchor(0.5f, 0.5f));
        }

        public void SetSelected(bool isSelected)
        {
            IsSelected = isSelected;
            // Before AddMarker there is no native marker, so only the stored flag changes; that
            // flag then picks the icon when the marker is added.
            NativeMarker?.SetIcon(GetIcon(isSelected));
        }

        private static BitmapDescriptor GetIcon(bool isSelected)
        {
            return BitmapDescriptorFactory.DefaultMarker(isSelected ? BitmapDescriptorFactory.HueYellow : BitmapDescriptorFactory.HueOrange);
        }
    }
}
