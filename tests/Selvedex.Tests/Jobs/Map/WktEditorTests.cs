using System.Linq;
using System.Threading.Tasks;
using LanraVel.Client.Common.Models.Map.WktEdition;
using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Common.Views.Controls;
using LanraVel.Client.Common.Views.Map;
using Selvedex.Tests.Support;
using Xamarin.Forms;
using Xunit;

namespace Selvedex.Tests.Jobs.Map
{
    /// <summary>
    /// M9, the geometry editor (MapWktEditorPage with its WktEditorMenu), opened modally over the
    /// map as the form fields open it; what it draws is read on the Google map, what it returns in
    /// the caller's callback.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class WktEditorTests
    {
        private const string PointMode = "\uF3C5", PolygonMode = "\uF5EE", MultiPolygonMode = "\uF86C", Quit = "\uF060",
            Place = "\uF067", Undo = "\uF0E2", Move = "\uF044", Split = "\uF0C4", DeletePosition = "\uF1F8",
            ValidatePosition = "\uF00C", Validate = "\uF058";

        private readonly AppFixture _app;

        public WktEditorTests(AppFixture app) => _app = app;

        [Fact]
        public async Task A_polygon_is_placed_point_by_point_under_the_sight_and_validated_back_to_the_caller()
        {
            var (page, output) = await Open(new WktEditionInput());
            var map = page.FindByName<SelvedexMapControl>("MapControl");
            var menu = page.FindByName<WktEditorMenu>("ToolbarMenu");
            var google = await MapDriver.NativeMap(_app, map);

            await MapDriver.Tap(_app, menu, PolygonMode);
            foreach (var (x, y) in new[] { (7.40, 46.90), (7.42, 46.90), (7.42, 46.92), (7.50, 46.95) })
            {
                await MapDriver.MoveTo(_app, map, x, y);
                await MapDriver.Tap(_app, menu, Place);
            }
            Assert.Equal(4, google.Markers.Count);
            await MapDriver.Tap(_app, menu, Undo);
            Assert.Equal(3, google.Markers.Count);
            await MapDriver.Tap(_app, menu, ValidatePosition);

            var polygon = Assert.Single(google.Polygons);
            Assert.Equal(new[] { 46.90, 46.90, 46.92 }, polygon.Points.Take(3).Select(p => p.Latitude));
            await MapDriver.Tap(_app, menu, Validate);

            var result = await output.Task;
            Assert.False(result.DiscardChanges);
            Assert.StartsWith("POLYGON", result.Wkt);
            Assert.True(await _app.WaitUntil(() => _app.CurrentPage.Navigation.ModalStack.Count == 0));
        }

        private async Task<(MapWktEditorPage, TaskCompletionSource<WktEditionOutput>)> Open(WktEditionInput input)
        {
            await _app.GoTo("///MapPage", "MapPage");
            var output = new TaskCompletionSource<WktEditionOutput>();
            input.Callback = o =>
            {
                output.TrySetResult(o);
                return Task.CompletedTask;
            };
            var page = await _app.OnMain(async () =>
            {
                var editor = new MapWktEditorPage(input);
                await _app.CurrentPage.Navigation.PushModalAsync(editor);
                return editor;
            });
            Assert.True(await _app.WaitUntil(() => page.WktEditorViewModel?.IsViewActive == true, 10), "the editor did not appear");
            return (page, output);
        }
    }
}
