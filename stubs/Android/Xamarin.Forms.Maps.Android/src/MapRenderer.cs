// Stands in for Xamarin.Forms.Maps.Android: MapRenderer draws a Map on a Google map (a MapView that
// hands its GoogleMap to OnMapReady), moves the camera to each region MoveToRegion asks for, reports
// the region the camera settles on (SetVisibleRegion) and the map's taps (SendMapClicked);
// FormsMaps.Init keeps the activity.
using System;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Map), typeof(MapRenderer))]

namespace Xamarin.Forms.Maps.Android
{
    public class MapRenderer : ViewRenderer<Map, MapView>, IOnMapReadyCallback
    {
        public MapRenderer(Context context) : base(context)
        {
        }

        protected GoogleMap NativeMap { get; private set; }

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null && Control == null)
            {
                SetNativeControl(new MapView(Context));
                Control.GetMapAsync(this);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == nameof(Map.LastMoveToRegion))
            {
                MoveToRegion(Element.LastMoveToRegion);
            }
        }

        void IOnMapReadyCallback.OnMapReady(GoogleMap map) => OnMapReady(map);

        protected virtual void OnMapReady(GoogleMap map)
        {
            NativeMap = map;
            map.CameraIdle += OnCameraIdle;
            map.MapClick += OnMapClick;
            MoveToRegion(Element?.LastMoveToRegion);
        }

        /// <summary>The region the camera settled on: its centre, and the span its zoom shows on the screen.</summary>
        private void OnCameraIdle(object sender, EventArgs e)
        {
            var camera = NativeMap.CameraPosition;
            var screen = Device.Info.ScaledScreenSize;
            var longitudeDegrees = screen.Width * 360 / (256 * Math.Pow(2, camera.Zoom));
            var latitudeDegrees = longitudeDegrees * screen.Height / screen.Width * Math.Cos(camera.Target.Latitude * Math.PI / 180);
            Element?.SetVisibleRegion(new MapSpan(new Position(camera.Target.Latitude, camera.Target.Longitude), latitudeDegrees, longitudeDegrees));
        }

        private void OnMapClick(object sender, GoogleMap.MapClickEventArgs e)
        {
            Element?.SendMapClicked(new Position(e.Point.Latitude, e.Point.Longitude));
        }

        /// <summary>The zoom at which the span's width in longitude fills the screen's width.</summary>
        private void MoveToRegion(MapSpan span)
        {
            if (NativeMap == null || span == null)
            {
                return;
            }

            var zoom = Math.Log(Device.Info.ScaledScreenSize.Width * 360 / (256 * span.LongitudeDegrees), 2);
            zoom = Math.Max(0, Math.Min(NativeMap.MaxZoomLevel, zoom));
            NativeMap.MoveCamera(CameraUpdateFactory.NewLatLngZoom(new LatLng(span.Center.Latitude, span.Center.Longitude), (float)zoom));
        }

        protected override void Dispose(bool disposing)
        {
            if (NativeMap != null)
            {
                NativeMap.CameraIdle -= OnCameraIdle;
                NativeMap.MapClick -= OnMapClick;
            }

            NativeMap = null;
            base.Dispose(disposing);
        }
    }
}

namespace Xamarin
{
    public static class FormsMaps
    {
        public static bool IsInitialized { get; private set; }

        public static Context Context { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            Context = activity;
            IsInitialized = true;
        }
    }
}
