/*
 * Drives the geometry editor through the alerts it raises before work would be lost: quitting
 * after a change, deleting the shape, and switching the drawing mode over a drawn shape. Each test
 * first records how many alerts have been shown. It then triggers the action, finds the new alert
 * by title through Alert, and answers it first with false and then with true. A refusal must leave
 * the output pending or the shape drawn, and acceptance must complete or clear it. Open, Result
 * and the menu texts are shared with the rest of WktEditorTests.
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
using Unit.Client.Common.Map.Control;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace Selvedex.Tests.Jobs.Map
{
    /// <summary>The geometry editor's confirmations (discarding changes, deleting the shape).</summary>
    public partial class WktEditorTests
    {
        [Theory]
        [InlineData("POINT (10.42 46.92)")]
        [InlineData("POLYGON ((10.4 46.9, 10.42 46.9, 10.42 46.92, 10.4 46.9))")]
        public async Task Quitting_after_a_change_asks_to_discard_it_and_no_keeps_the_editor_open(string wkt)
        {
            // The custom ChangeTrackerPopupTtl is the title that the quit alert is matched by
            // below, with CanSaveOnCancelPopup turned off for this editor.
            var (page, output) = await Open(new WktEditionInput
            {
                Wkt = wkt,
                CanSaveOnCancelPopup = false,
                ChangeTrackerPopupTtl = "Discard the changes?",
            });
            var map = page.FindByName<SelvedexMapControl>("MapControl");
            var menu = page.FindByName<WktEditorMenu>("ToolbarMenu");
            var google = await MapDriver.NativeMap(_app, map);
            // Selects the vertex at latitude 46.92 by tapping its marker; Single throws unless
            // exactly one marker sits there, which holds for the point and for the triangle, whose
            // closing point repeats 46.9.
            await MapDriver.TapMarker(_app, google, google.Markers.Single(m => m.Position.Latitude == 46.92));
            // Move, a pan to 10.41/46.93 and ValidatePosition make the change that the quit
            // confirmation is about.
            await MapDriver.Tap(_app, menu, Move);
            await MapDriver.Pan(_app, google, map, 10.41, 46.93);
            await MapDriver.Tap(_app, menu, ValidatePosition);

            // Counting alerts before the tap lets Alert look only at ones raised afterwards, so an
            // older alert with the same title cannot satisfy it.
            var shown = _app.Alerts.Count;
            await MapDriver.Tap(_app, menu, Quit);
            (await Alert(shown, "Discard the changes?")).SetResult(false);
            // The pause gives any callback time to arrive, so finding the output still pending
            // means the editor stayed open and not that the check ran too early.
            await Task.Delay(200);
            Assert.False(output.Task.IsCompleted);
            // Recounted because the alert just answered stays in _app.Alerts and would otherwise
            // match the next search.
            shown = _app.Alerts.Count;
            await MapDriver.Tap(_app, menu, Quit);
            (await Alert(shown, "Discard the changes?")).SetResult(true);
            // Accepting the discard completes the output, and DiscardChanges marks it as a quit
            // without saving.
            Assert.True((await Result(output)).DiscardChanges);
        }

        [Fact]
        public async Task Deleting_the_shape_asks_first_and_gives_no_geometry_back()
        {
            var (page, output) = await Open(new WktEditionInput { Wkt = "POINT (10.4 46.9)" });
            var delete = page.FindByName<Button>("DeleteBtn");
            // The default input is editable, so the delete button shows; the read-only test checks
            // the opposite.
            Assert.True(delete.IsVisible);

            var shown = _app.Alerts.Count;
            await MapDriver.Click(_app, delete);
            (await Alert(shown, ResStrings.WktEditorDeletingShape_Ttl)).SetResult(false);
            // As in the quit test, the pause makes the pending check meaningful after the refusal.
            await Task.Delay(200);
            Assert.False(output.Task.IsCompleted);
            shown = _app.Alerts.Count;
            await MapDriver.Click(_app, delete);
            (await Alert(shown, ResStrings.WktEditorDeletingShape_Ttl)).SetResult(true);
            var result = await Result(output);
            // A confirmed delete is not a discard: the output carries no Wkt but DiscardChanges
            // stays false, which tells it apart from a quit.
            Assert.Null(result.Wkt);
            Assert.False(result.DiscardChanges);
        }

        [Fact]
        public async Task Changing_the_mode_over_a_drawn_shape_asks_first_and_clears_it()
        {
            var (page, output) = await Open(new WktEditionInput());
            var map = page.FindByName<SelvedexMapControl>("MapControl");
            var menu = page.FindByName<WktEditorMenu>("ToolbarMenu");
            var google = await MapDriver.NativeMap(_app, map);
            await MapDriver.Tap(_app, menu, PolygonMode);
            // Three vertices, the fewest that WktEditorTests shows are accepted as an area; two
            // come back discarded.
            foreach (var (x, y) in new[] { (10.40, 46.90), (10.42, 46.90), (10.42, 46.92) })
            {
                await MapDriver.MoveTo(_app, map, x, y);
                await MapDriver.Tap(_app, menu, Place);
            }
            await MapDriver.Tap(_app, menu, ValidatePosition);

            var shown = _app.Alerts.Count;
            await MapDriver.Tap(_app, menu, PointMode);
            (await Alert(shown, ResStrings.WktEditorChangingMode_Ttl)).SetResult(false);
            // After the refusal the drawn area must still be on the native map.
            Assert.Single(google.Polygons);
            shown = _app.Alerts.Count;
            await MapDriver.Tap(_app, menu, PointMode);
            (await Alert(shown, ResStrings.WktEditorChangingMode_Ttl)).SetResult(true);
            // The clearing may land after the alert closes, so the polygon count is polled instead
            // of read once.
            Assert.True(await _app.WaitUntil(() => google.Polygons.Count == 0, 5), "the area is still drawn");
            Assert.Equal(MapInteractionMode.None, map.InteractionMode);
            // With the mode reset, validating the position alone completes the editor with a
            // point, the same path as the pan test in WktEditorTests.
            await MapDriver.Tap(_app, menu, ValidatePosition);
            Assert.StartsWith("POINT", (await Result(output)).Wkt);
        }

        /// <summary>
        /// Polls up to 10 for an alert with exactly this title among those raised after
        /// shownBefore, then returns the first such one, whose SetResult answers it; the failure
        /// message names the missing title.
        /// </summary>
        private async Task<AlertArguments> Alert(int shownBefore, string title)
        {
            Assert.True(await _app.WaitUntil(() => _app.Alerts.Skip(shownBefore).Any(a => a.Title == title), 10), $"no alert {title}");
            return _app.Alerts.Skip(shownBefore).First(a => a.Title == title);
        }
    }
}
