/*
 * Opens the geometry editor modally over the map page with a WktEditionInput, drives its toolbar
 * menu and the native map through MapDriver, and checks both what is drawn there and what the
 * editor hands to its callback. Open wires the input's Callback to a TaskCompletionSource and
 * waits for the editor's view model to become active; Result then waits up to ten seconds on that
 * source. The fixture, and with it the app, is shared by the collection, so DisposeAsync returns
 * to the map after every test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LanraVel.Client.Common.Models.Map.WktEdition;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Common.Views.Controls;
using LanraVel.Client.Common.Views.Map;
using Selvedex.Tests.Support;
using Unit.Common.Model.Map.Shapes;
using Unit.Common.Tools.Map;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace Selvedex.Tests.Jobs.Map
{
    /// <summary>
    /// The geometry editor (MapWktEditorPage with its WktEditorMenu), opened modally over the
    /// map as the form fields open it; what it draws is read on the Google map, what it returns in
    /// the caller's callback.
    /// </summary>
    [Collection(AppCollection.Name)]
    public partial class WktEditorTests : IAsyncLifetime
    {
        /// <summary>
        /// Menu item texts handed to MapDriver.Tap to choose which menu item is tapped; the tests
        /// refer to the items only through these names.
        /// </summary>
        private const string PointMode = "\uF3C5", PolygonMode = "\uF5EE", MultiPolygonMode = "\uF86C", Quit = "\uF060",
            Place = "\uF067", Undo = "\uF0E2", Move = "\uF044", Split = "\uF0C4", DeletePosition = "\uF1F8",
            ValidatePosition = "\uF00C", Validate = "\uF058";

        private readonly AppFixture _app;

        public WktEditorTests(AppFixture app) => _app = app;

        public Task InitializeAsync() => Task.CompletedTask;

        /// <summary>
        /// xUnit calls this after each test, passed or failed, so a test that leaves the editor
        /// open does not affect the next one in the collection.
        /// </summary>
        public Task DisposeAsync() => MapDriver.BackToMap(_app);

        [Fact]
        public async Task A_polygon_is_placed_point_by_point_under_the_sight_and_validated_back_to_the_caller()
        {
            var (page, output) = await Open(new WktEditionInput());
            var map = page.FindByName<SelvedexMapControl>("MapControl");
            var menu = page.FindByName<WktEditorMenu>("ToolbarMenu");
            var google = await MapDriver.NativeMap(_app, map);

            await MapDriver.Tap(_app, menu, PolygonMode);
            // Four positions are placed and the last one, 10.50/46.95, is then undone: markers go
            // from 4 to 3 and the area keeps the first three.
            foreach (var (x, y) in new[] { (10.40, 46.90), (10.42, 46.90), (10.42, 46.92), (10.50, 46.95) })
            {
                await MapDriver.MoveTo(_app, map, x, y);
                await MapDriver.Tap(_app, menu, Place);
            }
            Assert.Equal(4, google.Markers.Count);
            await MapDriver.Tap(_app, menu, Undo);
            Assert.Equal(3, google.Markers.Count);
            await MapDriver.Tap(_app, menu, ValidatePosition);

            var polygon = Assert.Single(google.Polygons);
            // Only the first three points are compared because the drawn polygon may carry more,
            // such as a closing point; their latitudes follow the order in which they were placed.
            Assert.Equal(new[] { 46.90, 46.90, 46.92 }, polygon.Points.Take(3).Select(p => p.Latitude));
            await MapDriver.Tap(_app, menu, Validate);

            var result = await Result(output);
            Assert.False(result.DiscardChanges);
            Assert.StartsWith("POLYGON", result.Wkt);
            // An empty modal stack shows the editor closed itself after handing back the result.
            Assert.True(await _app.WaitUntil(() => _app.CurrentPage.Navigation.ModalStack.Count == 0));
        }

        [Fact]
        public async Task An_area_is_edited_position_by_position_delete_move_and_split()
        {
            // Four corners plus a closing point that repeats the first one.
            var (page, output) = await Open(new WktEditionInput
            {
                Wkt = "POLYGON ((10.4 46.9, 10.42 46.9, 10.42 46.92, 10.4 46.92, 10.4 46.9))",
                CanSaveOnCancelPopup = false,
                ChangeTrackerPopupTtl = "Discard the changes?",
            });
            var map = page.FindByName<SelvedexMapControl>("MapControl");
            var menu = page.FindByName<WktEditorMenu>("ToolbarMenu");
            var google = await MapDriver.NativeMap(_app, map);
            // LatLngComparer collapses the repeated closing point, so the square counts 4 distinct
            // corners.
            Assert.Equal(4, Assert.Single(google.Polygons).Points.Distinct(new LatLngComparer()).Count());

            // Deletes the corner at 10.42/46.92, which takes the distinct corners from 4 to 3.
            await MapDriver.TapMarker(_app, google, google.Markers.Single(m => m.Position.Latitude == 46.92 && m.Position.Longitude == 10.42));
            await MapDriver.Tap(_app, menu, DeletePosition);
            Assert.Equal(3, Assert.Single(google.Polygons).Points.Distinct(new LatLngComparer()).Count());

            // Selects 10.4/46.9, which is the first point and also the closing point, moves it by
            // panning to 10.39/46.89 and validates; the drawn area must then contain the new spot.
            await MapDriver.TapMarker(_app, google, google.Markers.Single(m => m.Position.Latitude == 46.9 && m.Position.Longitude == 10.4));
            await MapDriver.Tap(_app, menu, Move);
            await MapDriver.Pan(_app, google, map, 10.39, 46.89);
            await MapDriver.Tap(_app, menu, ValidatePosition);
            Assert.Contains(Assert.Single(google.Polygons).Points, p => p.Latitude == 46.89 && p.Longitude == 10.39);

            // Tapping the map at 10.41/46.91 and then Split adds one position, bringing the
            // distinct corners back from 3 to 4.
            await MapDriver.TapMap(_app, google, 10.41, 46.91);
            await MapDriver.Tap(_app, menu, Split);
            Assert.Equal(4, Assert.Single(google.Polygons).Points.Distinct(new LatLngComparer()).Count());

            await MapDriver.Tap(_app, menu, Validate);
            // The returned Wkt is parsed back, and the single shape must be a UnitPolygon holding
            // both the split position and the moved one.
            var area = (UnitPolygon)Assert.Single(WktConverter.GetShapes((await Result(output)).Wkt));
            Assert.Equal(4, area.Geopath.Distinct().Count());
            Assert.Contains(area.Geopath, p => p.Latitude == 46.89 && p.Longitude == 10.39);
        }

        [Fact]
        public async Task Read_only_opens_with_quit_only_and_gives_the_geometry_back_unchanged()
        {
            const string wkt = "POLYGON ((10.4 46.9, 10.42 46.9, 10.42 46.92, 10.4 46.9))";
            var (page, output) = await Open(new WktEditionInput { Wkt = wkt, IsReadOnly = true });
            var menu = page.FindByName<WktEditorMenu>("ToolbarMenu");
            // Read-only hides the delete button.
            Assert.False(page.FindByName<Button>("DeleteBtn").IsVisible);

            // In read-only mode neither the mode item nor Validate may complete the output; after
            // the pause it is still pending.
            await MapDriver.Tap(_app, menu, PointMode);
            await MapDriver.Tap(_app, menu, Validate);
            await Task.Delay(200);
            Assert.False(output.Task.IsCompleted);
            await MapDriver.Tap(_app, menu, Quit);
            var result = await Result(output);
            Assert.False(result.DiscardChanges);
            // The expected value is the input after a round trip through WktConverter, so only the
            // converter's own formatting is compared and not the literal text.
            Assert.Equal(WktConverter.GetWkt(WktConverter.GetShapes(wkt)), result.Wkt);
        }

        [Fact]
        public async Task An_area_of_two_positions_is_not_valid_and_comes_back_discarded()
        {
            var (page, output) = await Open(new WktEditionInput());
            var map = page.FindByName<SelvedexMapControl>("MapControl");
            var menu = page.FindByName<WktEditorMenu>("ToolbarMenu");
            await MapDriver.Tap(_app, menu, PolygonMode);
            // Only two positions, one fewer than an area needs.
            foreach (var (x, y) in new[] { (10.40, 46.90), (10.42, 46.90) })
            {
                await MapDriver.MoveTo(_app, map, x, y);
                await MapDriver.Tap(_app, menu, Place);
            }
            await MapDriver.Tap(_app, menu, ValidatePosition);
            await MapDriver.Tap(_app, menu, Validate);
            var result = await Result(output);
            // Validate does not keep the editor open with an invalid area; it completes with
            // DiscardChanges set and no Wkt.
            Assert.True(result.DiscardChanges);
            Assert.Null(result.Wkt);
        }

        [Fact]
        public async Task A_point_is_taken_under_the_sight_where_the_user_pans_to()
        {
            var (page, output) = await Open(new WktEditionInput());
            var map = page.FindByName<SelvedexMapControl>("MapControl");
            var menu = page.FindByName<WktEditorMenu>("ToolbarMenu");
            // No mode is chosen, so panning the sight to 11.1/47.2 and validating the position is
            // enough to return a point.
            await MapDriver.Pan(_app, await MapDriver.NativeMap(_app, map), map, 11.1, 47.2);
            await MapDriver.Tap(_app, menu, ValidatePosition);
            var point = (UnitPoint)Assert.Single(WktConverter.GetShapes((await Result(output)).Wkt));
            // Rounded to six decimals so small floating-point differences from the map camera
            // don't fail the exact comparison.
            Assert.Equal((11.1, 47.2), (Math.Round(point.Longitude, 6), Math.Round(point.Latitude, 6)));
        }

        [Fact]
        public async Task An_area_drawn_in_multi_polygon_mode_comes_back()
        {
            var (page, output) = await Open(new WktEditionInput());
            var map = page.FindByName<SelvedexMapControl>("MapControl");
            var menu = page.FindByName<WktEditorMenu>("ToolbarMenu");
            var google = await MapDriver.NativeMap(_app, map);
            await MapDriver.Tap(_app, menu, MultiPolygonMode);
            foreach (var (x, y) in new[] { (10.0, 46.0), (10.05, 46.0), (10.05, 46.05) })
            {
                await MapDriver.MoveTo(_app, map, x, y);
                await MapDriver.Tap(_app, menu, Place);
            }
            await MapDriver.Tap(_app, menu, ValidatePosition);
            Assert.Single(google.Polygons);
            await MapDriver.Tap(_app, menu, Validate);
            // One area drawn in multi-polygon mode comes back as a plain POLYGON, not as a
            // multi-polygon.
            Assert.StartsWith("POLYGON", (await Result(output)).Wkt);
        }

        /// <summary>
        /// Compares native positions by exact latitude and longitude so Distinct can collapse a
        /// polygon's repeated closing point; equal coordinates give equal XORed hashes, which keeps
        /// GetHashCode consistent with Equals.
        /// </summary>
        private sealed class LatLngComparer : IEqualityComparer<Android.Gms.Maps.Model.LatLng>
        {
            public bool Equals(Android.Gms.Maps.Model.LatLng a, Android.Gms.Maps.Model.LatLng b) => a.Latitude == b.Latitude && a.Longitude == b.Longitude;

            public int GetHashCode(Android.Gms.Maps.Model.LatLng p) => p.Latitude.GetHashCode() ^ p.Longitude.GetHashCode();
        }

        /// <summary>
        /// WaitAsync throws a TimeoutException after ten seconds, so a callback that never comes
        /// fails the test instead of hanging it.
        /// </summary>
        private static async Task<WktEditionOutput> Result(TaskCompletionSource<WktEditionOutput> output) =>
            await output.Task.WaitAsync(TimeSpan.FromSeconds(10));

        /// <summary>
        /// Goes to the map page first, then points the input's Callback at a fresh source;
        /// TrySetResult keeps the first result and ignores any later call instead of throwing.
        /// </summary>
        private async Task<(MapWktEditorPage, TaskCompletionSource<WktEditionOutput>)> Open(WktEditionInput input)
        {
            await _app.GoTo("///MapPage", "MapPage");
            var output = new TaskCompletionSource<WktEditionOutput>();
            input.Callback = o =>
            {
                output.TrySetResult(o);
                return Task.CompletedTask;
            };
            // The editor page is built and pushed inside OnMain, because Xamarin.Forms views are
            // created and navigated on the main thread.
            var page = await _app.OnMain(async () =>
            {
                var editor = new MapWktEditorPage(input);
                await _app.CurrentPage.Navigation.PushModalAsync(editor);
                return editor;
            });
            // The null-conditional check covers the moment before the page has its view model;
            // being active is what marks the editor as ready to drive.
            Assert.True(await _app.WaitUntil(() => page.WktEditorViewModel?.IsViewActive == true, 10), "the editor did not appear");
            return (page, output);
        }
    }
}
