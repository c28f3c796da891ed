/*
 * Checks that the bridge record's position and outline are set through the modal geometry editor,
 * and that the axis picker offers only the axes near the record. Before Load, the test writes two
 * axes into the server data directory, then opens the record. It drives the editor by pressing its
 * toolbar buttons, found by their text, and by moving the editor map. The results are read back
 * from the record, its field values and the database summary.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LanraVel.Client.Common.Views.Controls;
using LanraVel.Client.Common.Views.Form.Factory;
using LanraVel.Client.Common.Views.Form.FormFields;
using LanraVel.Client.Common.Views.Form.FormFields.Map;
using LanraVel.Client.Common.Views.Map;
using LanraVel.Common.Model.FormDefinition.List;
using Selvedex.Tests.Support;
using Sharpnado.Tabs;
using Unit.Common.Enum;
using Unit.Common.Model.Map.Shapes;
using Unit.Common.Tools.Map.Coordinates;
using Unit.Common.Tools.Map;
using Xamarin.Forms;
using Xunit;
using static Selvedex.Tests.Jobs.Forms.FormsData;

namespace Selvedex.Tests.Jobs.Forms
{
    /// <summary>
    /// A record's position and outline set through the geometry editor, and the axes near
    /// it offered by the axis picker.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class LocationTests
    {
        /// <summary>
        /// Texts of the editor's toolbar buttons; each button is found by comparing its Text with
        /// one of these.
        /// </summary>
        private const string ValidatePosition = "\uF00C", Validate = "\uF058", PolygonMode = "\uF5EE", Place = "\uF067", Move = "\uF044";
        private readonly AppFixture _app;

        public LocationTests(AppFixture app) => _app = app;

        /// <summary>
        /// Waits until a geometry editor is on the modal stack and takes the top-most one; the
        /// short delay gives its map and menu time to build before they are used.
        /// </summary>
        private async Task<MapWktEditorPage> Editor()
        {
            MapWktEditorPage editor = null;
            Assert.True(await _app.WaitUntil(() => (editor = Shell.Current.Navigation.ModalStack.OfType<MapWktEditorPage>().LastOrDefault()) != null), "no geometry editor");
            await Task.Delay(200);
            return editor;
        }

        /// <summary>
        /// Presses the single menu button whose text is the glyph; Single fails if the button is
        /// missing or shown twice. A 50 ms pause follows each press.
        /// </summary>
        private Task Tap(MapWktEditorPage editor, string glyph) => _app.OnMain(async () =>
        {
            var menu = editor.FindByName<WktEditorMenu>("ToolbarMenu");
            ((IButtonController)((StackLayout)menu.Content).Children.OfType<Button>().Single(b => b.Text == glyph)).SendClicked();
            await Task.Delay(50);
        });

        /// <summary>
        /// Moves the editor map to a longitude and latitude; the moved point and the polygon
        /// corners are set after such moves.
        /// </summary>
        private Task MoveTo(MapWktEditorPage editor, double longitude, double latitude) => _app.OnMain(() =>
        {
            editor.FindByName<SelvedexMapControl>("MapControl").MoveTo(new UnitPoint(longitude, latitude));
            return Task.CompletedTask;
        });

        [Fact]
        public async Task Position_and_outline_come_from_the_geometry_editor_and_nearby_axes_are_offered()
        {
            // The server knows two axes: one through the bridge, one far away.
            var bridge = new UnitPoint(7.4386, 46.951).ConvertCoordinates(Epsg.WGS84, Epsg.LV95);
            // The bridge point is first converted to LV95 metres. This builds a 1000 m horizontal
            // segment centred on a point: for x = 2600000 and y = 1200000 it gives [[2599500,
            // 1200000], [2600500, 1200000]].
            string Line(double x, double y) => string.Format(CultureInfo.InvariantCulture, "[[{0:0.#}, {1:0.#}], [{2:0.#}, {1:0.#}]]", x - 500, y, x + 500);
            // The second axis lies 60000 m east and 60000 m north of the bridge, far from the
            // record, so the picker must leave it out.
            File.WriteAllText(Path.Combine(_app.ServerDataDir, "axes.json"),
                $"[{{\"id\": \"{Guid.NewGuid()}\", \"nummer\": \"A1\", \"name\": \"Aare\", \"points\": {Line(bridge.Longitude, bridge.Latitude)}, \"refPoints\": []}}," +
                $" {{\"id\": \"{Guid.NewGuid()}\", \"nummer\": \"R7\", \"name\": \"Rhine\", \"points\": {Line(bridge.Longitude + 60000, bridge.Latitude + 60000)}, \"refPoints\": []}}]");
            await Load(_app);
            var page = Assert.IsType<FormPage>(await Open(_app, Bridge));

            // The axis picker offers the axes near the record.
            var axes = Control<UnitAxisPicker>(page, 43);
            // Picker entries are named "number - name" from the axis data.
            Assert.True(await _app.WaitUntil(() => axes.ItemsSource?.Cast<ListItemModel>().Any(i => i.NameEn == "A1 - Aare") == true));
            Assert.DoesNotContain(axes.ItemsSource.Cast<ListItemModel>(), i => i.NameEn == "R7 - Rhine");
            // Switches to the tab at index 3 before the coordinates and WKT controls are used.
            await _app.OnMain(() => page.FindByName<TabHostView>("_tabHostView").SelectedIndex = 3);
            var record = page.ViewModel.Source;

            // The position: edited from the coordinates field, the record's point moved to the
            // map's sight.
            await _app.OnMain(() => { Control<MapCoordinatesControl>(page, 40).EditCommand.Execute(null); return true; });
            var editor = await Editor();
            var google = await Map.MapDriver.NativeMap(_app, editor.FindByName<SelvedexMapControl>("MapControl"));
            // The record's own marker is found at its stored coordinates, within 1e-6 degrees, and
            // tapped so that Move acts on it.
            await Map.MapDriver.TapMarker(_app, google, google.Markers.First(m => Math.Abs(m.Position.Latitude - 46.951) < 1e-6 && Math.Abs(m.Position.Longitude - 7.4386) < 1e-6));
            await Tap(editor, Move);
            await MoveTo(editor, 7.4452, 46.9466);
            // ValidatePosition and then Validate are pressed, in that order, to commit the moved
            // point.
            await Tap(editor, ValidatePosition);
            await Tap(editor, Validate);
            // The record's coordinates change after the editor closes, so they are polled; on
            // failure the message shows the values reached.
            Assert.True(await _app.WaitUntil(() => Math.Abs(record.Latitude - 46.9466) < 1e-6 && Math.Abs(record.Longitude - 7.4452) < 1e-6),
                $"{record.Latitude} {record.Longitude}");
            Assert.False(string.IsNullOrEmpty(Value(record, 40).ValueStr));
            // The database summary must follow the new latitude as well.
            Assert.True(await _app.WaitUntil(async () => Math.Abs((await Summary(Bridge)).Latitude - 46.9466) < 1e-6));

            // The outline: an area drawn for the WKT field.
            await _app.OnMain(() =>
            {
                var icon = Control<MapWktControl>(page, 41).FindByName<Label>("MapIcon");
                // The tap recognizer may sit on the icon or on a view below the control, so both
                // places are searched.
                var tap = icon.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault()
                          ?? Descendants(Control<MapWktControl>(page, 41)).OfType<View>().SelectMany(v => v.GestureRecognizers).OfType<TapGestureRecognizer>().First();
                tap.SendTapped(icon);
                return true;
            });
            editor = await Editor();
            await Tap(editor, PolygonMode);
            // Each corner is placed at the map's position after the move that precedes it.
            foreach (var (x, y) in new[] { (7.445, 46.946), (7.446, 46.946), (7.446, 46.947) })
            {
                await MoveTo(editor, x, y);
                await Tap(editor, Place);
            }
            await Tap(editor, ValidatePosition);
            await Tap(editor, Validate);
            Assert.True(await _app.WaitUntil(() => Value(record, 41).ValueWkt?.StartsWith("POLYGON") == true), Value(record, 41).ValueWkt ?? "no WKT");
            // A WKT polygon repeats its first point to close the ring, so Distinct is needed to
            // count the three placed corners.
            Assert.Equal(3, ((UnitPolygon)WktConverter.GetShapes(Value(record, 41).ValueWkt).Single()).Geopath.Distinct().Count());
            // Ends on the map page for the next test in the collection.
            await _app.GoTo("///MapPage", "MapPage");
        }
    }
}
