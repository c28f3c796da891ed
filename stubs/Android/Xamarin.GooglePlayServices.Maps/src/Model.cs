// Stands in for the Google Maps binding's Android.Gms.Maps.Model: positions, the options types and the
// shapes, markers and tile overlays they make (each removes itself from its map), bitmap descriptors,
// stroke patterns, and the tile providers (UrlTileProvider fetches each tile from its URL).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        /// <summary>
        /// The real LatLng clamps latitude to -90..90 and wraps longitude into -180..180 (excluding
        /// 180). This stub keeps both as given, so LatLng(100, 190) stays (100, 190) here instead
        /// of becoming (90, -170).
        /// </summary>
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public sealed class CameraPosition : Java.Lang.Object
    {
        public CameraPosition(LatLng target, float zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        public LatLng Target { get; }
        public float Zoom { get; }
    }

    public sealed class BitmapDescriptor : Java.Lang.Object
    {
        /// <summary>
        /// Unlike the real descriptor, which holds an image, this one keeps only a text label of
        /// where it came from, such as the hue or the bitmap's width and height, and no pixels.
        /// </summary>
        internal BitmapDescriptor(string source) { Source = source; }

        internal string Source { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public const float HueRed = 0f;
        public const float HueOrange = 30f;
        public const float HueYellow = 60f;
        public const float HueAzure = 210f;

        public static BitmapDescriptor DefaultMarker() => DefaultMarker(HueRed);
        public static BitmapDescriptor DefaultMarker(float hue) => new BitmapDescriptor("default:" + hue);
        public static BitmapDescriptor FromBitmap(Android.Graphics.Bitmap image) => new BitmapDescriptor($"bitmap:{image.Width}x{image.Height}");
    }

    public abstract class PatternItem : Java.Lang.Object
    {
    }

    public sealed class Dot : PatternItem
    {
    }

    public sealed class Gap : PatternItem
    {
        public Gap(float length) { Length = length; }
        public float Length { get; }
    }

    public sealed class Dash : PatternItem
    {
        public Dash(float length) { Length = length; }
        public float Length { get; }
    }

    public sealed class MarkerOptions : Java.Lang.Object
    {
        internal LatLng Position;
        internal string Title;
        internal BitmapDescriptor Icon = BitmapDescriptorFactory.DefaultMarker();
        internal float ZIndex;

        public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }
        public MarkerOptions SetTitle(string title) { Title = title; return this; }
        public MarkerOptions SetIcon(BitmapDescriptor icon) { Icon = icon; return this; }
        /// <summary>
        /// This stub ignores u and v and stores no anchor, whereas the real options keep them and
        /// place the icon's point (u, v), 0.5 and 1 by default, on the marker's position.
        /// </summary>
        public MarkerOptions Anchor(float u, float v) => this;
        public MarkerOptions InvokeZIndex(float zIndex) { ZIndex = zIndex; return this; }
    }

    public sealed class PolygonOptions : Java.Lang.Object
    {
        internal readonly List<LatLng> Points = new List<LatLng>();
        internal int FillColor;
        internal int StrokeColor = unchecked((int)0xFF000000);
        internal float StrokeWidth = 10;
        internal float ZIndex;
        internal bool Clickable;
        internal IList<PatternItem> StrokePattern;

        public PolygonOptions Add(LatLng point) { Points.Add(point); return this; }
        public PolygonOptions InvokeFillColor(int color) { FillColor = color; return this; }
        public PolygonOptions InvokeStrokeColor(int color) { StrokeColor = color; return this; }
        public PolygonOptions InvokeStrokeWidth(float width) { StrokeWidth = width; return this; }
        public PolygonOptions InvokeZIndex(float zIndex) { ZIndex = zIndex; return this; }
        public PolygonOptions InvokeClickable(bool clickable) { Clickable = clickable; return this; }
        public PolygonOptions InvokeStrokePattern(IList<PatternItem> pattern) { StrokePattern = pattern; return this; }
    }

    public sealed class PolylineOptions : Java.Lang.Object
    {
        internal readonly List<LatLng> Points = new List<LatLng>();
        internal int Color = unchecked((int)0xFF000000);
        internal float Width = 10;
        internal float ZIndex;
        internal bool Clickable;
        internal IList<PatternItem> Pattern;

        public PolylineOptions Add(LatLng point) { Points.Add(point); return this; }
        public PolylineOptions InvokeColor(int color) { Color = color; return this; }
        public PolylineOptions InvokeWidth(float width) { Width = width; return this; }
        public PolylineOptions InvokeZIndex(float zIndex) { ZIndex = zIndex; return this; }
        public PolylineOptions InvokeClickable(bool clickable) { Clickable = clickable; return this; }
        public PolylineOptions InvokePattern(IList<PatternItem> pattern) { Pattern = pattern; return this; }
    }

    public sealed class TileOverlayOptions : Java.Lang.Object
    {
        internal ITileProvider TileProvider;

        public TileOverlayOptions InvokeTileProvider(ITileProvider tileProvider) { TileProvider = tileProvider; return this; }
    }

    /// <summary>What every map element shares: the id the map gave it, and Remove, which takes it off the map.</summary>
    public abstract class MapElement<T> : Java.Lang.Object where T : MapElement<T>
    {
        private readonly Action<T> _remove;

        internal MapElement(string id, Action<T> remove)
        {
            Id = id;
            _remove = remove;
        }

        public string Id { get; }
        public float ZIndex { get; set; }

        public void Remove() => _remove((T)this);
    }

    public sealed class Marker : MapElement<Marker>
    {
        internal Marker(string id, MarkerOptions o, Action<Marker> remove) : base(id, remove)
        {
            Position = o.Position;
            Title = o.Title;
            Icon = o.Icon;
            ZIndex = o.ZIndex;
        }

        public LatLng Position { get; set; }
        public string Title { get; set; }
        internal BitmapDescriptor Icon { get; private set; }

        public void SetIcon(BitmapDescriptor icon) => Icon = icon;
    }

    public sealed class Polygon : MapElement<Polygon>
    {
        internal Polygon(string id, PolygonOptions o, Action<Polygon> remove) : base(id, remove)
        {
            Points = o.Points.ToList();
            FillColor = o.FillColor;
            StrokeColor = o.StrokeColor;
            StrokeWidth = o.StrokeWidth;
            ZIndex = o.ZIndex;
            Clickable = o.Clickable;
            StrokePattern = o.StrokePattern;
        }

        /// <summary>
        /// The real Polygon and Polyline return a copy from their points getter, so edits to that
        /// list change nothing. Here the getter returns the shape's own list, so adding to it
        /// changes the shape's points.
        /// </summary>
        public IList<LatLng> Points { get; set; }
        public int FillColor { get; set; }
        public int StrokeColor { get; set; }
        public float StrokeWidth { get; set; }
        public bool Clickable { get; set; }
        public IList<PatternItem> StrokePattern { get; set; }
    }

    public sealed class Polyline : MapElement<Polyline>
    {
        internal Polyline(string id, PolylineOptions o, Action<Polyline> remove) : base(id, remove)
        {
            Points = o.Points.ToList();
            Color = o.Color;
            Width = o.Width;
            ZIndex = o.ZIndex;
            Clickable = o.Clickable;
            Pattern = o.Pattern;
        }

        public IList<LatLng> Points { get; set; }
        public int Color { get; set; }
        public float Width { get; set; }
        public bool Clickable { get; set; }
        public IList<PatternItem> Pattern { get; set; }
    }

    public sealed class TileOverlay : MapElement<TileOverlay>
    {
        internal TileOverlay(string id, TileOverlayOptions o, Action<TileOverlay> remove) : base(id, remove)
        {
            TileProvider = o.TileProvider;
        }

        internal ITileProvider TileProvider { get; }
    }

    public sealed class Tile : Java.Lang.Object
    {
        public Tile(int width, int height, byte[] data)
        {
            Width = width;
            Height = height;
            Data = data;
        }

        public int Width { get; }
        public int Height { get; }
        public byte[] Data { get; }
    }

    public interface ITileProvider : Android.Runtime.IJavaObject
    {
        Tile GetTile(int x, int y, int zoom);
    }

    public static class TileProvider
    {
        public static readonly Tile NoTile = new Tile(-1, -1, null);
    }

    public abstract class UrlTileProvider : Java.Lang.Object, ITileProvider
    {
        private static readonly HttpClient Client = new HttpClient();
        private readonly int _width;
        private readonly int _height;

        protected UrlTileProvider(int width, int height)
        {
            _width = width;
            _height = height;
        }

        public abstract Java.Net.URL GetTileUrl(int x, int y, int zoom);

        /// <summary>NoTile where the provider gives no URL; null (try again later) when the download fails.</summary>
        public Tile GetTile(int x, int y, int zoom)
        {
            var url = GetTileUrl(x, y, zoom);
            if (url == null)
            {
                return TileProvider.NoTile;
            }

            try
            {
                return new Tile(_width, _height, Client.GetByteArrayAsync(url.ToString()).GetAwaiter().GetResult());
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
