/*
 * Places a record's reference point through the placement map and checks what is computed against
 * an axis. The test writes the axis data as a JSON file into the fixture's server data folder,
 * loads the forms' data, attaches the axis to the record and opens the placement map twice from
 * the reference point control: once to cancel, once to pan and validate. DisposeAsync returns to
 * the main map after each test so the next one starts there.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LanraVel.Client.Common.Domain.Manager.Data;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Views.Controls;
using LanraVel.Client.Common.Views.Form.Factory;
using LanraVel.Client.Common.Views.Form.FormFields.Map;
using LanraVel.Client.Common.Views.Map;
using LanraVel.Common.Model.FormData;
using Selvedex.Tests.Jobs.Forms;
using Selvedex.Tests.Support;
using Unit.Common.Enum;
using Unit.Common.Model.Map.Shapes;
using Unit.Common.Tools.Map.Coordinates;
using Xamarin.Forms;
using Xunit;

namespace Selvedex.Tests.Jobs.Map
{
    /// <summary>
    /// A record's reference point placed on the placement map, from behind the licence; the
    /// axis look-up and the linear point come from the server stand-in's axes.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class PlacementTests : IAsyncLifetime
    {
        private readonly AppFixture _app;

        public PlacementTests(AppFixture app) => _app = app;

        public Task InitializeAsync() => Task.CompletedTask;

        public Task DisposeAsync() => MapDriver.BackToMap(_app);

        [Fact]
        public async Task A_reference_point_placed_on_the_map_gets_its_position_and_linear_point_cancel_leaves_it()
        {
            // The server knows an axis running 1 km west to east through the bridge, with a
            // reference point at its start; the record's axis field names it.
            var bridge = new UnitPoint(7.4386, 46.951).ConvertCoordinates(Epsg.WGS84, Epsg.LV95);
            var axisId = Guid.NewGuid();
            // Invariant culture and at most three decimals keep a dot as decimal sign in the JSON
            // whatever the device culture.
            string X(double v) => v.ToString("0.###", CultureInfo.InvariantCulture);
            File.WriteAllText(Path.Combine(_app.ServerDataDir, "axes.json"),
                $"[{{\"id\": \"{axisId}\", \"name\": \"Aare\", \"points\": [[{X(bridge.Longitude - 500)}, {X(bridge.Latitude)}], [{X(bridge.Longitude + 500)}, {X(bridge.Latitude)}]], " +
                $"\"refPoints\": [{{\"id\": \"{Guid.NewGuid()}\", \"name\": \"BP 12\", \"absoluteCalibratedU\": 0}}]}}]");
            await FormsData.Load(_app);
            var record = await _app.OnMain(() => FormDataManager.Instance.GetSelvedexObject(FormsData.Bridge));
            // Field 43 of the record names the axis, so the placement resolves this axis.
            FormsData.Value(record, 43).Values.Add(new ListItemValueModel { ValueExternalItemId = axisId });

            var form = (FormPage)await FormsData.Open(_app, FormsData.Bridge);
            // Field 42 is the reference point control whose map label opens the placement map.
            var bp = FormsData.Control<UnitBezugspunkt>(form, 42);
            var onMap = bp.FindByName<Label>("LblForMapClicked");

            await MapDriver.TapView(_app, onMap);
            var placement = await Placement();
            await MapDriver.Click(_app, FormsData.Descendants(placement).OfType<Button>().Single(b => b.Text == ResStrings.Cancel_Btn));
            Assert.True(await _app.WaitUntil(() => _app.CurrentPage is FormPage), "cancel does not go back to the record");
            // After cancel, the reference point has no coordinate.
            Assert.Null(bp.Source.Bezugspunkt?.CoordinateX);

            await MapDriver.TapView(_app, onMap);
            placement = await Placement();
            var map = placement.FindByName<SelvedexMapControl>("MapControl");
            // The map is panned to 0.0005° north of the bridge, the point validated next.
            await MapDriver.Pan(_app, await MapDriver.NativeMap(_app, map), map, 7.4386, 46.9515);
            await MapDriver.Click(_app, FormsData.Descendants(placement).OfType<Button>().Single(b => b.Text == ResStrings.Validate_Btn));
            Assert.True(await _app.WaitUntil(() => _app.CurrentPage is FormPage), "validate does not go back to the record");

            // The linear point is filled in after returning, so the test polls until its name is
            // set.
            Assert.True(await _app.WaitUntil(() => bp.Source.Bezugspunkt?.Nummer != null, 10), "no linear point");
            var placed = bp.Source.Bezugspunkt;
            Assert.Equal((7.4386, 46.9515), (Math.Round(placed.CoordinateX.Value, 6), Math.Round(placed.CoordinateY.Value, 6)));
            Assert.Equal(axisId, placed.AxisId);
            Assert.Equal("BP 12", placed.Nummer);
            // The point sits on the axis midpoint's easting, 500 m from the start where BP 12 has
            // U 0, so U is about 500.
            Assert.InRange(placed.MeterU.Value, 499m, 501m);
            // 0.0005° of latitude is about 55.6 m, so the offset from the axis falls between 50
            // and 60.
            Assert.InRange(placed.MeterV.Value, 50m, 60m);
            await _app.GoTo("///MapPage", "MapPage");
        }

        private async Task<MapPlacementPage> Placement()
        {
            Assert.True(await _app.WaitUntil(() => _app.CurrentPage is MapPlacementPage), "the placement map is not shown");
            return (MapPlacementPage)_app.CurrentPage;
        }
    }
}
