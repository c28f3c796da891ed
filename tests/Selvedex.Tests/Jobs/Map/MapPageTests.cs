/*
 * Drives the main map end to end through the shared app fixture: state is changed on the UI thread
 * with _app.OnMain, the test polls with _app.WaitUntil, and results are read both on
 * SelvedexMapControl and on the native Google map it wraps. Each test opens the map through
 * OpenMap, which sets the map view model's extent before navigating so the page starts on it.
 * Records, map layers, the native map type and the location variable set by a test are undone in
 * finally blocks. The repository, the device's layers and the CrossViewModelLocator view model are
 * used by the other tests of the collection too.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using LanraVel.Client.Common.Domain;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Repositories.Interfaces;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Services;
using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Common.Views.Controls;
using LanraVel.Client.Common.Views.Map;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.FormDefinition;
using LanraVel.Common.Model.Map;
using LanraVel.Common.Model.User;
using Selvedex.Tests.Support;
using Unit.Client.Common.Map.Control;
using Unit.Common.Model.Map;
using Unit.Common.Model.Map.Layers.Tile;
using Unit.Common.Model.Map.MapObjects;
using Unit.Common.Model.Map.Shapes;
using Xamarin.Forms;
using Xunit;

namespace Selvedex.Tests.Jobs.Map
{
    /// <summary>
    /// The main map (MapPage): browsing the nearby records, the label and interaction modes
    /// and measuring from its tools list, read on the map control and its Google map.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class MapPageTests
    {
        /// <summary>
        /// Texts of the measuring menu's items, which MapDriver.Tap looks up by text; each is named
        /// by the step it performs in these tests.
        /// </summary>
        private const string Line = "\uF86C", Area = "\uF5EE", Add = "\uF067", Undo = "\uF0E2", Close = "\uF00C", Quit = "\uF00D";

        private readonly AppFixture _app;

        public MapPageTests(AppFixture app) => _app = app;

        [Fact]
        public async Task Map_draws_the_records_within_5_km_with_their_labels_and_keeps_the_extent_it_leaves_with()
        {
            // The device holds the records' form definition and their summaries, as an import
            // leaves them.
            await LocalStoreHandler.Instance.PutObject(Form.Id, Form);
            // The summary repository is resolved from the container, so inserts here are what the
            // map reads when it appears.
            var repository = SimpleIoc.Default.GetInstance<ISelvedexObjectSummaryRepository>();
            var oak = Record("Oak", "17", 9.502, 47.301);
            var meadow = Record("Meadow", "18", 9.51, 47.305);
            // Meadow also carries an outline; its northern corner at 47.31 is what the polygon
            // check below reads back from the Google map.
            meadow.Polygons = new List<UnitPolygon> { new UnitPolygon(new List<UnitPoint> { new UnitPoint(9.51, 47.30), new UnitPoint(9.52, 47.30), new UnitPoint(9.52, 47.31) }) };
            // Far lies at 9.6, 47.4, outside the extent opened below (longitude 9.49 to 9.53,
            // latitude 47.29 to 47.32), so only two of the three names may reach the map.
            var farAway = Record("Far", "19", 9.6, 47.4);
            foreach (var record in new[] { oak, meadow, farAway })
                await repository.InsertOrUpdateAsync(record);
            // The records are deleted in finally even when an assertion fails, so later tests in
            // the collection do not find them.
            try
            {
                var (page, map, google) = await OpenMap(new MapExtent(9.49, 47.29, 9.53, 47.32));
                // The name test is a substring check against the three names; a count of exactly 2
                // proves Far was left out.
                Assert.True(await _app.WaitUntil(() => map.MapShapes.Count(s => s.Name != null && "Oak Meadow Far".Contains(s.Name)) == 2), "the nearby records are not on the map");
                Assert.Contains(google.Markers, m => m.Title == "Oak");
                var polygon = Assert.Single(google.Polygons);
                Assert.Equal(47.31, polygon.Points.Max(p => p.Latitude));
                // With all labels on, a label reads number, dash, name: Oak with number 17 gives
                // "17 - Oak". Sorting makes the drawing order irrelevant.
                Assert.Equal(new[] { "17 - Oak", "18 - Meadow" }, map.MapLabels.Where(l => l.Id == oak.Id || l.Id == meadow.Id).Select(l => l.Text).OrderBy(t => t));
                // Counts taken with labels on, compared after labels are switched off.
                var (drawn, labels) = (google.Markers.Count, map.MapLabels.Count);

                // The tools list toggles the names off and back, and switches to pins only.
                var tools = await MapDriver.OpenTools(_app, page);
                // From the starting All mode, the name button leaves numbers only, and the choice
                // is also stored on the user.
                await MapDriver.Click(_app, Tool(tools, ResStrings.MapLabelDisplayName_Btn));
                Assert.Equal(MapLabelMode.Number, map.MapLabelMode);
                Assert.Contains(map.MapLabels, l => l.Id == oak.Id && l.Text == "17");
                Assert.Equal(MapLabelMode.Number, UserManager.Instance.MyUser.MapLabelMode);
                await MapDriver.Click(_app, Tool(tools, ResStrings.MapLabelDisplayNumber_Btn));
                Assert.Equal(MapLabelMode.None, map.MapLabelMode);
                Assert.Empty(map.MapLabels);
                // Labels are drawn as Google markers: with none shown, the marker count drops by
                // exactly the label count taken before.
                Assert.Equal(drawn - labels, google.Markers.Count);
                // The name button and then the number button bring the mode back to All; the mode
                // between the two clicks is not checked.
                await MapDriver.Click(_app, Tool(tools, ResStrings.MapLabelDisplayName_Btn));
                await MapDriver.Click(_app, Tool(tools, ResStrings.MapLabelDisplayNumber_Btn));
                Assert.Equal(MapLabelMode.All, map.MapLabelMode);
                await MapDriver.Click(_app, Tool(tools, ResStrings.Pin_Btn));
                Assert.Equal(MapInteractionMode.SelectPinOnly, map.InteractionMode);
                await MapDriver.Click(_app, Tool(tools, ResStrings.TapToSelect_Btn));
                Assert.Equal(MapInteractionMode.Normal, map.InteractionMode);

                // Leaving the map keeps its extent on the device.
                var shown = await _app.OnMain(() => map.GetEnvelope());
                // Navigating away from the map is what makes it store its extent.
                await _app.GoTo("///RegisterPage", "RegisterPage");
                Assert.True(await _app.WaitUntil(async () =>
                {
                    // Polled until the stored device record has the same minimum and maximum
                    // longitude as the envelope shown.
                    var device = await LocalStoreHandler.Instance.GetObject<DeviceModel>("MyDevice");
                    return device?.EnvelopeMinX == shown.MinX && device.EnvelopeMaxX == shown.MaxX;
                }, 10), "the extent is not saved");
            }
            finally
            {
                foreach (var record in new[] { oak, meadow, farAway })
                    await repository.DeleteAsync(record);
            }
        }

        [Fact]
        public async Task Measure_from_the_tools_list_gives_a_line_in_m_and_an_area_in_m2_then_closes_to_normal()
        {
            // The extent is centred near 7.0, 46.0, where all measured points lie.
            var (page, map, google) = await OpenMap(new MapExtent(6.99, 45.99, 7.02, 46.02));
            var tools = await MapDriver.OpenTools(_app, page);
            var menu = page.FindByName<WktMeasurementMenu>("MeasureMenu");
            var value = page.FindByName<Label>("MeasureValueLbl");

            await MapDriver.Click(_app, Tool(tools, ResStrings.MeasureDistance_Btn));
            Assert.Equal(MapInteractionMode.measuringDistance, map.InteractionMode);
            // Each point is set by moving the map onto the coordinate and then tapping Add on the
            // measuring menu.
            await MapDriver.MoveTo(_app, map, 7.0, 46.0);
            await MapDriver.Tap(_app, menu, Add);
            // A single point has no length, so no value is shown yet.
            Assert.False(value.IsVisible);
            await MapDriver.MoveTo(_app, map, 7.0, 46.01);
            await MapDriver.Tap(_app, menu, Add);
            Assert.True(value.IsVisible);
            // 0.01° of latitude is about 1 112 m, so the text is four digits with an optional
            // group separator between the first and the rest.
            Assert.Matches(@"^1\D?11\d m$", value.Text);
            // Both points form one polyline on the Google map.
            Assert.Equal(2, Assert.Single(google.Polylines).Points.Count);
            // From 3 km on, the line is given in km.
            await MapDriver.MoveTo(_app, map, 7.0, 46.04);
            await MapDriver.Tap(_app, menu, Add);
            // The line now spans 0.04° of latitude, about 4.45 km, hence one digit, any decimal
            // sign and two decimals.
            Assert.Matches(@"^4\D4\d km$", value.Text);
            // Two undos drop the last two points and leave only the first, so the value is hidden
            // again.
            await MapDriver.Tap(_app, menu, Undo);
            await MapDriver.Tap(_app, menu, Undo);
            Assert.False(value.IsVisible);

            // Area switches the running measurement to surface mode without leaving the menu.
            await MapDriver.Tap(_app, menu, Area);
            Assert.Equal(MapInteractionMode.measuringSurface, map.InteractionMode);
            foreach (var (x, y) in new[] { (7.0, 46.0), (7.01, 46.0), (7.01, 46.01) })
            {
                await MapDriver.MoveTo(_app, map, x, y);
                await MapDriver.Tap(_app, menu, Add);
            }
            // Close ends the ring: a right triangle with legs of 0.01° of longitude (about 773 m
            // at 46° N) and 0.01° of latitude (about 1 112 m), about 429 800 m². The pattern
            // allows separators in "429 8xx".
            await MapDriver.Tap(_app, menu, Close);
            Assert.Matches(@"^4\D?2\d\D?\d{3} m²$", value.Text);
            // Drawn the other way round, the area is the same.
            await MapDriver.Tap(_app, menu, Quit);
            // After Quit the tools list is closed, so it is opened again to restart measuring.
            await MapDriver.Click(_app, Tool(await MapDriver.OpenTools(_app, page), ResStrings.MeasureDistance_Btn));
            await MapDriver.Tap(_app, menu, Area);
            // The same three corners in the opposite turning order must give the same area.
            foreach (var (x, y) in new[] { (7.0, 46.0), (7.01, 46.01), (7.01, 46.0) })
            {
                await MapDriver.MoveTo(_app, map, x, y);
                await MapDriver.Tap(_app, menu, Add);
            }
            await MapDriver.Tap(_app, menu, Close);
            Assert.Matches(@"^4\D?2\d\D?\d{3} m²$", value.Text);

            // Quit ends measuring: normal mode, no value, no measuring view model and no shapes
            // left on the Google map.
            await MapDriver.Tap(_app, menu, Quit);
            Assert.Equal(MapInteractionMode.Normal, map.InteractionMode);
            Assert.False(value.IsVisible);
            Assert.Null(map.WktMeasureViewModel);
            Assert.Empty(google.Polygons);
            Assert.Empty(google.Polylines);
        }

        [Fact]
        public async Task Map_materials_menu_adds_the_offline_tiles_with_their_watermark_and_switches_the_native_base_map()
        {
            // The device holds an offline map layer whose package has one downloaded tile.
            var package = new OfflineMapPackageModel { Id = Guid.NewGuid(), TileFormat = "image/png" };
            package.OfflineMapMaterials.Add(new OfflineMapMaterialModel
            {
                OfflineMapPackageId = package.Id, Z = 12, TileStartX = 2140, TileEndX = 2141, TileStartY = 1434, TileEndY = 1435,
                DownloadStatus = OfflineMapDownloadStatus.UpToDate,
            });
            var layer = new MapLayerModel { Id = Guid.NewGuid(), LayerName = "Survey", TileType = TileLayerType.Geopackage, Watermark = "(c) Survey", Order = "1" };
            layer.OfflineMapPackagesModel.Add(package);
            // Tiles are stored as root/package id/zoom/x/y.png; this is the single file of the
            // package's range present on disk.
            var tile = Path.Combine(MapLayerModel.OfflineMapMaterialsRootPath, package.Id.ToString(), "12", "2140", "1434.png");
            Directory.CreateDirectory(Path.GetDirectoryName(tile));
            // The provider must hand back these bytes unchanged, as checked below.
            File.WriteAllBytes(tile, new byte[] { 137, 80, 78, 71 });
            var viewModel = CrossViewModelLocator.Instance.MapViewModel;
            // Kept so the finally block can put the shared view model's native map type back.
            var nativeType = viewModel.SelectedNativeMapType;
            UserManager.Instance.MyDevice.MapLayers.Add(layer);
            try
            {
                var (page, map, google) = await OpenMap(new MapExtent(9.49, 47.29, 9.53, 47.32));
                // The materials menu opens by tapping the frame in the page's grid that holds an
                // image.
                await MapDriver.TapView(_app, ((Grid)page.Content).Children.OfType<Frame>().Single(f => f.Content is Image));
                var list = page.FindByName<ListView>("LstMaps");
                var items = ((List<MapMaterialMenuGroup>)list.ItemsSource).SelectMany(g => g).ToList();
                // The offline layer comes first, then the four native map types in this order, so
                // items[1] is the plan and items[3] the satellite view.
                Assert.Equal(new[] { "Survey", ResStrings.SwitchPlan_Btn, ResStrings.SwitchHybride_Btn, ResStrings.SwitchSatellite_Btn, ResStrings.SwitchRelief_Btn }, items.Select(i => i.Name));

                await Select(list, items[0]);
                var overlay = Assert.Single(google.TileOverlays);
                // TileOverlay does not expose its provider publicly, so it is read through
                // reflection to ask for tiles directly.
                var provider = (ITileProvider)typeof(TileOverlay).GetProperty("TileProvider", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(overlay);
                // Tile 2140, 1434 at zoom 12 is inside the package and on disk; x 2142 is past
                // TileEndX 2141, so the provider answers NoTile.
                Assert.Equal(new byte[] { 137, 80, 78, 71 }, provider.GetTile(2140, 1434, 12).Data);
                Assert.Same(TileProvider.NoTile, provider.GetTile(2142, 1434, 12));
                Assert.Equal("(c) Survey", page.FindByName<Label>("WatermarkLbl").Text);
                Assert.True(page.FindByName<Label>("WatermarkLbl").IsVisible);

                await Select(list, items[3]);
                // The satellite entry maps to the Google satellite type and to Native2 on the view
                // model.
                Assert.Equal(GoogleMap.MapTypeSatellite, google.MapType);
                Assert.Equal(TileLayerType.Native2, viewModel.SelectedNativeMapType);
                // Choosing the plan switches back to the normal type and clears the satellite
                // entry's selection.
                await Select(list, items[1]);
                Assert.Equal(GoogleMap.MapTypeNormal, google.MapType);
                Assert.False(items[3].IsSelected);

                // Selecting the offline layer again removes its overlay and hides its watermark.
                await Select(list, items[0]);
                Assert.Empty(google.TileOverlays);
                Assert.False(page.FindByName<Label>("WatermarkLbl").IsVisible);
            }
            finally
            {
                // The layer is removed from the device so other tests see the original list.
                UserManager.Instance.MyDevice.MapLayers.Remove(layer);
                await _app.OnMain(() => viewModel.SelectedNativeMapType = nativeType);
            }
        }

        [Fact]
        public async Task The_gps_button_makes_the_map_follow_the_device_until_the_user_pans()
        {
            var (page, map, google) = await OpenMap(new MapExtent(6.5, 46.4, 6.7, 46.6));
            var viewModel = CrossViewModelLocator.Instance.MapViewModel;
            // The device position is given through this variable as latitude, comma, longitude, as
            // the assertions below read it.
            Environment.SetEnvironmentVariable("SELVEDEX_LOCATION", "46.52,6.63");
            try
            {
                await MapDriver.Click(_app, page.FindByName<Button>("GpsBtn"));
                // The centre must reach the given latitude within 1e-9 degrees.
                Assert.True(await _app.WaitUntil(() => Math.Abs(map.VisibleRegion.Center.Latitude - 46.52) < 1e-9, 10), "the map does not go to the device");
                Assert.True(viewModel.IsGpsActivated && viewModel.IsShowingLocation);
                // A new position while following must move the map again.
                Environment.SetEnvironmentVariable("SELVEDEX_LOCATION", "46.53,6.64");
                Assert.True(await _app.WaitUntil(() => Math.Abs(map.VisibleRegion.Center.Latitude - 46.53) < 1e-9, 10), "the map does not follow the device");

                // A pan by the user must turn following off.
                await MapDriver.Pan(_app, google, map, 6.6, 46.45);
                Assert.True(await _app.WaitUntil(() => !viewModel.IsGpsActivated, 5), "a pan does not stop the following");
                Environment.SetEnvironmentVariable("SELVEDEX_LOCATION", "46.54,6.65");
                // The wait gives a still-running follow time to move the map to 46.54; the centre
                // must stay at the pan target.
                await Task.Delay(3000);
                Assert.Equal(46.45, map.VisibleRegion.Center.Latitude, 9);
            }
            finally
            {
                // The variable is cleared and GPS turned off on the UI thread so later tests start
                // without following.
                Environment.SetEnvironmentVariable("SELVEDEX_LOCATION", null);
                await _app.OnMain(() =>
                {
                    viewModel.UpdateGpsActivation(false);
                    return Task.CompletedTask;
                });
            }
        }

        /// <summary>
        /// Selects a menu entry on the UI thread by setting SelectedItem; the tests read the map's
        /// reaction right after.
        /// </summary>
        private Task Select(ListView list, MapMaterialMenuItem item) => _app.OnMain(() =>
        {
            list.SelectedItem = item;
            return Task.CompletedTask;
        });

        /// <summary>
        /// Opens the map page on the given extent and returns the page, its map control and the
        /// Google map behind it.
        /// </summary>
        private async Task<(MapPage, SelvedexMapControl, Android.Gms.Maps.GoogleMap)> OpenMap(MapExtent extent)
        {
            // The map shows the view model's extent when it appears.
            if (_app.CurrentPage is MapPage)
                await _app.GoTo("///RegisterPage", "RegisterPage");
            // The extent is set on the view model before navigating, while the map page is not
            // shown.
            await _app.OnMain(() => CrossViewModelLocator.Instance.MapViewModel.MapExtent = extent);
            await _app.GoTo("///MapPage", "MapPage");
            var page = (MapPage)_app.CurrentPage;
            var map = page.FindByName<SelvedexMapControl>("MapControl");
            return (page, map, await MapDriver.NativeMap(_app, map));
        }

        /// <summary>
        /// Single throws when no button or more than one button in the tools list has the text.
        /// </summary>
        private static Button Tool(StackLayout tools, string text) => tools.Children.OfType<Button>().Single(b => b.Text == text);

        /// <summary>
        /// One form definition for the whole class; every record made by Record points to it, and
        /// it is marked as geolocated.
        /// </summary>
        private static readonly FormDefinitionModel Form = new FormDefinitionModel { Id = Guid.NewGuid(), NameEn = "Tree", NameDe = "Baum", IsGeolocated = true };

        private static SelvedexObjectSummary Record(string name, string number, double longitude, double latitude)
        {
            // Id and RootId share one new Guid, so each record is its own root.
            var id = Guid.NewGuid();
            return new SelvedexObjectSummary { Id = id, RootId = id, FormDefinitionId = Form.Id, Name = name, Number = number, Longitude = longitude, Latitude = latitude };
        }
    }
}
