/*
 * Runs the Android map renderer end to end. A test activity initialises Xamarin.Forms and the maps
 * and loads a page whose content is a UnitMapControl. The main looper is then pumped so that the
 * renderer and then the GoogleMap get created. A shape handed to the control must then appear as
 * one clickable polygon.
 */
using System.Collections.Generic;
using Android.Gms.Maps;
using Android.OS;
using Unit.Client.Common.Map.Control;
using Unit.Client.Droid.Maps;
using Unit.Common.Model.Map.MapElements;
using Unit.Common.Model.Map.Shapes;
using Xamarin;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Selvedex.Tests.Droid
{
    public class MapRendererTests
    {
        [Fact]
        public void PageWithMapControlGetsItsRendererAndDrawsAddedShapeAsPolygon()
        {
            var activity = new TestActivity();
            Forms.Init(activity, null);
            FormsMaps.Init(activity, null);
            var mapControl = new UnitMapControl();

            activity.Load(new Xamarin.Forms.Application { MainPage = new ContentPage { Content = mapControl } });
            RunMainLooper();

            var renderer = Assert.IsType<UnitMapControlRenderer_droid>(Platform.GetRenderer(mapControl));
            var mapReady = new MapReadyCallback();
            // The looper is run again so that the callback can store the map before it is read
            // below.
            renderer.Control.GetMapAsync(mapReady);
            RunMainLooper();

            var triangle = new List<UnitPoint> { new UnitPoint(7.0, 46.0), new UnitPoint(7.1, 46.0), new UnitPoint(7.1, 46.1) };
            // Polygons are checked without running the looper again, so the control must draw the
            // shape within this call.
            mapControl.UpdateMapShapes(new List<IMapShape> { new MapWktObject(new UnitPolygon(triangle)) });

            var polygon = Assert.Single(mapReady.Map.Polygons);
            // The second value of each UnitPoint, 46.0 or 46.1, comes back as the polygon point's
            // latitude.
            Assert.Equal(new[] { 46.0, 46.0, 46.1 }, new[] { polygon.Points[0].Latitude, polygon.Points[1].Latitude, polygon.Points[2].Latitude });
            Assert.True(polygon.Clickable);
        }

        private static void RunMainLooper()
        {
            // Quit is posted behind the messages already queued, so Loop handles those and then
            // returns instead of blocking the test.
            new Handler(Looper.MainLooper).Post(Looper.MainLooper.Quit);
            Looper.Loop();
        }

        private class TestActivity : FormsAppCompatActivity
        {
            public void Load(Xamarin.Forms.Application application) => LoadApplication(application);
        }

        /// <summary>
        /// Derives from Java.Lang.Object, as Xamarin.Android requires of a class implementing a
        /// Java interface such as IOnMapReadyCallback.
        /// </summary>
        private class MapReadyCallback : Java.Lang.Object, IOnMapReadyCallback
        {
            public GoogleMap Map { get; private set; }

            public void OnMapReady(GoogleMap googleMap) => Map = googleMap;
        }
    }
}
