using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Unit.Common.Model.Map.MapElements;

namespace Unit.Client.Droid.Maps.Markers
{
    /// <summary>
    /// A label's text drawn into a bitmap on a light background and shown as a marker below the
    /// label's position; the text of a selected shape's label is red.
    /// </summary>
    public class LabelMarker_droid
    {
        private const float TextSize = 32f;
        private const int Padding = 8;

        private readonly MarkerOptions _markerOptions;

        public LabelMarker_droid(IMapLabel mapLabel, bool isSelected)
        {
            var paint = new Paint
            {
                Color = isSelected ? Color.ParseColor("#FF8B0000") : Color.Black,
                TextSize = TextSize,
                AntiAlias = true
            };

            var text = mapLabel.Text ?? string.Empty;
            var bitmap = Bitmap.CreateBitmap((int)paint.MeasureText(text) + 2 * Padding, (int)TextSize + 2 * Padding, Bitmap.Config.Argb8888);
            var canvas = new Canvas(bitmap);
            canvas.DrawColor(Color.ParseColor("#B0FFFFFF"));
            canvas.DrawText(text, Padding, Padding + TextSize * 0.8f, paint);

            _markerOptions = new MarkerOptions()
                .SetPosition(new LatLng(mapLabel.Latitude, mapLabel.Longitude))
                .SetIcon(BitmapDescriptorFactory.FromBitmap(bitmap))
                .Anchor(0.5f, 0f);
        }

        public Marker NativeMarker { get; private set; }

        public string Id => NativeMarker?.Id;

        public void AddMarker(GoogleMap googleMap)
        {
            NativeMarker = googleMap.AddMarker(_markerOptions);
        }
    }
}
