// Stands in for the Google Maps binding's Android.Gms.Maps: GoogleMap holds the polygons, polylines,
// markers and tile overlays added to it (each removed again by its own Remove), its camera, UI
// settings and events (shape, map and marker taps, camera moves); MapView hands the map to its
// IOnMapReadyCallback on the main looper.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.OS;

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback : Android.Runtime.IJavaObject
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public class MapView : Android.Widget.FrameLayout
    {
        private GoogleMap _map;

        public MapView(Context context) : base(context)
        {
        }

        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            _map ??= new GoogleMap();
            new Handler(Looper.MainLooper).Post(() => callback.OnMapReady(_map));
        }
    }

    public class UiSettings : Java.Lang.Object
    {
        public bool MyLocationButtonEnabled { get; set; } = true;
        public bool ZoomControlsEnabled { get; set; }
    }

    public sealed class GoogleMap : Java.Lang.Object
    {
        public const int MapTypeNone = 0;
        public const int MapTypeNormal = 1;
        public const int MapTypeSatellite = 2;
        public const int MapTypeTerrain = 3;
        public const int MapTypeHybrid = 4;

        private readonly List<Polygon> _polygons = new List<Polygon>();
        private readonly List<Polyline> _polylines = new List<Polyline>();
        private readonly List<Marker> _markers = new List<Marker>();
        private readonly List<TileOverlay> _tileOverlays = new List<TileOverlay>();
        private IOnMarkerClickListener _markerClickListener;
        private int _lastId;

        internal GoogleMap()
        {
        }

        public UiSettings UiSettings { get; } = new UiSettings();
        public bool BuildingsEnabled { get; set; }
        public int MapType { get; set; } = MapTypeNormal;
        public float MaxZoomLevel { get; private set; } = 21;
        public CameraPosition CameraPosition { get; private set; } = new CameraPosition(new LatLng(0, 0), 2);

        /// <summary>
        /// These lists of added elements have no counterpart on the real GoogleMap. They let code
        /// read back what was added, and each element's Remove takes it off its list again.
        /// </summary>
        public IReadOnlyList<Polygon> Polygons => _polygons;
        public IReadOnlyList<Polyline> Polylines => _polylines;
        public IReadOnlyList<Marker> Markers => _markers;
        public IReadOnlyList<TileOverlay> TileOverlays => _tileOverlays;

        /// <summary>
        /// Only MoveCamera raises events here. Nothing in this sealed class invokes PolygonClick,
        /// PolylineClick or MapClick or calls the stored marker click listener, whereas the real
        /// map raises them when the user taps.
        /// </summary>
        public event EventHandler<PolygonClickEventArgs> PolygonClick;
        public event EventHandler<PolylineClickEventArgs> PolylineClick;
        public event EventHandler<CameraMoveStartedEventArgs> CameraMoveStarted;
        public event EventHandler<MapClickEventArgs> MapClick;
        public event EventHandler CameraIdle;

        public void SetOnMarkerClickListener(IOnMarkerClickListener listener) => _markerClickListener = listener;

        /// <summary>
        /// Here the preference becomes MaxZoomLevel directly, while on the real map MaxZoomLevel
        /// reports the highest zoom the map type offers at the current camera position.
        /// </summary>
        public void SetMaxZoomPreference(float maxZoomPreference) => MaxZoomLevel = maxZoomPreference;

        public Polygon AddPolygon(PolygonOptions options)
        {
            var polygon = new Polygon(NextId("pg"), options, p => _polygons.Remove(p));
            _polygons.Add(polygon);
            return polygon;
        }

        public Polyline AddPolyline(PolylineOptions options)
        {
            var polyline = new Polyline(NextId("pl"), options, p => _polylines.Remove(p));
            _polylines.Add(polyline);
            return polyline;
        }

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(NextId("m"), options, m => _markers.Remove(m));
            _markers.Add(marker);
            return marker;
        }

        public TileOverlay AddTileOverlay(TileOverlayOptions options)
        {
            var overlay = new TileOverlay(NextId("t"), options, t => _tileOverlays.Remove(t));
            _tileOverlays.Add(overlay);
            return overlay;
        }

        /// <summary>Moves the camera at once: the move counts as one the code asked for, and the camera settles.</summary>
        public void MoveCamera(CameraUpdate update)
        {
            CameraMoveStarted?.Invoke(this, new CameraMoveStartedEventArgs(OnCameraMoveStartedListener.ReasonDeveloperAnimation));
            CameraPosition = update.Apply(CameraPosition);
            CameraIdle?.Invoke(this, EventArgs.Empty);
        }

        private string NextId(string prefix) => prefix + _lastId++;

        public interface IOnMarkerClickListener : Android.Runtime.IJavaObject
        {
            bool OnMarkerClick(Marker marker);
        }

        public static class OnCameraMoveStartedListener
        {
            public const int ReasonGesture = 1;
            public const int ReasonApiAnimation = 2;
            public const int ReasonDeveloperAnimation = 3;
        }

        public class PolygonClickEventArgs : EventArgs
        {
            public PolygonClickEventArgs(Polygon polygon) { Polygon = polygon; }
            public Polygon Polygon { get; }
        }

        public class PolylineClickEventArgs : EventArgs
        {
            public PolylineClickEventArgs(Polyline polyline) { Polyline = polyline; }
            public Polyline Polyline { get; }
        }

        public class MapClickEventArgs : EventArgs
        {
            public MapClickEventArgs(LatLng point) { Point = point; }
            public LatLng Point { get; }
        }

        public class CameraMoveStartedEventArgs : EventArgs
        {
            public CameraMoveStartedEventArgs(int reason) { Reason = reason; }
            public int Reason { get; }
        }
    }

    public sealed class CameraUpdate : Java.Lang.Object
    {
        private readonly Func<CameraPosition, CameraPosition> _apply;

        internal CameraUpdate(Func<CameraPosition, CameraPosition> apply) { _apply = apply; }

        internal CameraPosition Apply(CameraPosition current) => _apply(current);
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewLatLngZoom(LatLng latLng, float zoom) => new CameraUpdate(_ => new CameraPosition(latLng, zoom));
    }
}
