using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.Gms.Maps;
using Selvedex.Tests.Support;
using Unit.Common.Model.Map.Shapes;
using Xamarin.Forms;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Selvedex.Tests.Jobs.Map
{
    /// <summary>
    /// What a user does on a map screen: tap a toolbar button, move the map under the sight; and
    /// the Google map that the control's renderer draws on.
    /// </summary>
    internal static class MapDriver
    {
        public static async Task<GoogleMap> NativeMap(AppFixture app, View mapControl)
        {
            var ready = new MapReady();
            await app.OnMain(() =>
            {
                ((MapRenderer)Platform.GetRenderer(mapControl)).Control.GetMapAsync(ready);
                return Task.CompletedTask;
            });
            Assert.True(await app.WaitUntil(() => ready.Map != null, 10), "the map control has no Google map");
            return ready.Map;
        }

        /// <summary>Taps the visible button of the toolbar whose glyph is given.</summary>
        public static Task Tap(AppFixture app, ContentView toolbar, string glyph) => app.OnMain(async () =>
        {
            var button = ((StackLayout)toolbar.Content).Children.OfType<Button>().Single(b => b.Text == glyph);
            Assert.True(button.IsVisible, $"button {(int)glyph[0]:X} is hidden");
            ((IButtonController)button).SendClicked();
            await Task.Delay(50);
        });

        public static bool IsShown(ContentView toolbar, string glyph) =>
            ((StackLayout)toolbar.Content).Children.OfType<Button>().Single(b => b.Text == glyph).IsVisible;

        /// <summary>Moves the map so that the sight (the centre) is on the point, as a pan does.</summary>
        public static Task MoveTo(AppFixture app, Unit.Client.Common.Map.Control.UnitMapControl map, double longitude, double latitude) =>
            app.OnMain(() =>
            {
                map.MoveTo(new UnitPoint(longitude, latitude));
                return Task.CompletedTask;
            });

        /// <summary>
        /// A pan by the user: the Google map reports a camera move started by a gesture, then the
        /// camera settles on the point.
        /// </summary>
        public static Task Pan(AppFixture app, GoogleMap google, Unit.Client.Common.Map.Control.UnitMapControl map, double longitude, double latitude) => app.OnMain(() =>
        {
            var started = (EventHandler<GoogleMap.CameraMoveStartedEventArgs>)typeof(GoogleMap).GetField(nameof(GoogleMap.CameraMoveStarted), BindingFlags.Instance | BindingFlags.NonPublic).GetValue(google);
            started?.Invoke(google, new GoogleMap.CameraMoveStartedEventArgs(GoogleMap.OnCameraMoveStartedListener.ReasonGesture));
            var span = map.VisibleRegion;
            map.MoveToRegion(new Xamarin.Forms.Maps.MapSpan(new Xamarin.Forms.Maps.Position(latitude, longitude), span.LatitudeDegrees, span.LongitudeDegrees));
            return Task.CompletedTask;
        });

        /// <summary>A tap on the map at a point that no marker or shape takes, as the Google map raises it.</summary>
        public static Task TapMap(AppFixture app, GoogleMap google, double longitude, double latitude) => app.OnMain(() =>
        {
            var click = (EventHandler<GoogleMap.MapClickEventArgs>)typeof(GoogleMap).GetField(nameof(GoogleMap.MapClick), BindingFlags.Instance | BindingFlags.NonPublic).GetValue(google);
            click?.Invoke(google, new GoogleMap.MapClickEventArgs(new Android.Gms.Maps.Model.LatLng(latitude, longitude)));
            return Task.CompletedTask;
        });

        /// <summary>A tap on a marker, as the Google map hands it to its marker click listener.</summary>
        public static Task TapMarker(AppFixture app, GoogleMap google, Android.Gms.Maps.Model.Marker marker) => app.OnMain(() =>
        {
            var listener = (GoogleMap.IOnMarkerClickListener)typeof(GoogleMap).GetField("_markerClickListener", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(google);
            listener.OnMarkerClick(marker);
            return Task.CompletedTask;
        });

        /// <summary>A tap on a polygon, as the Google map raises it.</summary>
        public static Task TapPolygon(AppFixture app, GoogleMap google, Android.Gms.Maps.Model.Polygon polygon) => app.OnMain(() =>
        {
            var click = (EventHandler<GoogleMap.PolygonClickEventArgs>)typeof(GoogleMap).GetField(nameof(GoogleMap.PolygonClick), BindingFlags.Instance | BindingFlags.NonPublic).GetValue(google);
            click?.Invoke(google, new GoogleMap.PolygonClickEventArgs(polygon));
            return Task.CompletedTask;
        });

        /// <summary>Closes what a test left open over the shell (an editor after a failure) and goes back to the map.</summary>
        public static Task BackToMap(AppFixture app) => app.OnMain(async () =>
        {
            while (Shell.Current.Navigation.ModalStack.Count > 0)
                await Shell.Current.Navigation.PopModalAsync();
            await Shell.Current.GoToAsync("///MapPage");
        });

        /// <summary>Opens the map page's tools list (its button toggles it) and gives it.</summary>
        public static async Task<StackLayout> OpenTools(AppFixture app, Page page)
        {
            var tools = page.FindByName<StackLayout>("ToolsList");
            if (!tools.IsVisible)
                await TapView(app, ((Layout)tools.Parent).Children.OfType<Image>().Single());
            Assert.True(tools.IsVisible);
            return tools;
        }

        /// <summary>Taps a view through its tap gesture recognizer.</summary>
        public static Task TapView(AppFixture app, View view) => app.OnMain(() =>
        {
            view.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(view);
            return Task.CompletedTask;
        });

        public static Task Click(AppFixture app, Button button) => app.OnMain(async () =>
        {
            ((IButtonController)button).SendClicked();
            await Task.Delay(50);
        });

        private sealed class MapReady : Java.Lang.Object, IOnMapReadyCallback
        {
            public GoogleMap Map { get; private set; }

            public void OnMapReady(GoogleMap googleMap) => Map = googleMap;
        }
    }
}
