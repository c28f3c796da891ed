/*
 * Exercises a record selected on the main map: its preview, opening it, editing its point or
 * outline in the WKT editor, and creating a new record with the creation wizard. ShowBridge loads
 * the forms' data, optionally stores an extra record and opens the map on an extent around the
 * bridges. MoveInEditor is the editing sequence both edit tests share. Stored and server copies
 * are read through FormsData.Stored and SyncSetup.OnServer inside WaitUntil, since the checks must
 * wait for saving and sending to finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LanraVel.Client.Common.Domain.Context;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Domain.Manager.Data;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Client.Common.Views.Controls;
using LanraVel.Client.Common.Views.Map;
using Selvedex.Tests.Jobs.Forms;
using Selvedex.Tests.Jobs.Sync;
using Selvedex.Tests.Support;
using Unit.Common.Model.Map;
using Unit.Common.Model.Map.Shapes;
using Xamarin.Forms;
using Xunit;

namespace Selvedex.Tests.Jobs.Map
{
    /// <summary>
    /// A record tapped on the main map, from behind the licence (an approved device holding the
    /// forms' definitions and records): its preview, opening it and editing its geometry,
    /// a point or an outline.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class RecordOnMapTests : IAsyncLifetime
    {
        private readonly AppFixture _app;

        public RecordOnMapTests(AppFixture app) => _app = app;

        public Task InitializeAsync() => Task.CompletedTask;

        public Task DisposeAsync() => MapDriver.BackToMap(_app);

        [Fact]
        public async Task A_tapped_record_shows_its_preview_and_opens_its_form()
        {
            var (page, google) = await ShowBridge();
            // Tapping the bridge's marker selects its record and shows its preview frame.
            await MapDriver.TapMarker(_app, google, google.Markers.Single(m => m.Title == "Aare bridge"));
            var viewModel = CrossViewModelLocator.Instance.MapViewModel;
            Assert.Equal(FormsData.Bridge, viewModel.SelectedObject?.Id);
            var preview = page.FindByName<Frame>("ObjectPreviewFrame");
            Assert.Contains(FormsData.Descendants(preview).OfType<Label>(), l => l.Text == "Aare bridge");

            await MapDriver.Click(_app, FormsData.Descendants(preview).OfType<Button>().Single(b => b.Text == ResStrings.Open_Btn));
            // Compared by type name once the form is open, then the test returns to the map.
            Assert.True(await _app.WaitUntil(() => _app.CurrentPage?.GetType().Name == "FormPage"), "the record's form is not open");
            await _app.GoTo("///MapPage", "MapPage");
        }

        [Fact]
        public async Task Editing_a_tapped_record_moves_it_where_the_editor_validates_it()
        {
            var (page, google) = await ShowBridge();
            await MapDriver.TapMarker(_app, google, google.Markers.Single(m => m.Title == "Aare bridge"));
            // The bridge's editor marker sits at latitude 46.951; it is moved to 7.44, 46.952.
            await MoveInEditor(page, 46.951, 7.44, 46.952);

            Assert.True(await _app.WaitUntil(async () => (await FormsData.Stored(FormsData.Bridge)).Latitude == 46.952, 10), "the record did not move");
            var stored = await FormsData.Stored(FormsData.Bridge);
            Assert.Equal(7.44, stored.Longitude, 6);
            // The editor must have closed, leaving no modal page.
            Assert.True(await _app.WaitUntil(() => _app.CurrentPage.Navigation.ModalStack.Count == 0));
        }

        [Fact]
        public async Task Editing_a_tapped_outline_stores_the_moved_corner_and_sends_it_to_the_server()
        {
            // A weir drawn as an outline east of the bridges, as the server sends a record (nothing to sync).
            var weir = Guid.Empty;
            // The weir is stored before the map appears, so it is drawn with the others.
            var (page, google) = await ShowBridge(() => _app.OnMain(async () =>
            {
                var record = await FormDataManager.Instance.InitializeNewSelvedexObject(new ObjectCreationContext
                {
                    SelectedFormDefId = FormsData.Survey,
                    SelectedMandantId = UserManager.Instance.MyUser.Mandants.First().Id,
                    Coordinates = new UnitPoint(7.456, 46.946),
                    Polygon = new UnitPolygon(new List<UnitPoint> { new UnitPoint(7.455, 46.945), new UnitPoint(7.457, 46.945), new UnitPoint(7.457, 46.947) }),
                });
                // Not marked for sync, so only the edit below can make it reach the server.
                record.ToSync = false;
                await FormDataManager.Instance.UpdateLocal(record, true);
                weir = record.Id;
            }));
            Android.Gms.Maps.Model.Polygon outline = null;
            // The outline is found by its corner at 46.947; the assignment inside the lambda keeps
            // the match for the tap.
            Assert.True(await _app.WaitUntil(() => (outline = google.Polygons.FirstOrDefault(p => p.Points.Any(c => c.Latitude == 46.947))) != null), "the outline is not on the map");
            await MapDriver.TapPolygon(_app, google, outline);
            // That corner is moved from 46.947 to 7.458, 46.948.
            await MoveInEditor(page, 46.947, 7.458, 46.948);

            Assert.True(await _app.WaitUntil(async () => (await FormsData.Stored(weir)).Polygons.Single().Geopath.Any(c => c.Latitude == 46.948), 10), "the outline was not stored");
            // The server's copy must show the moved corner within 30, proving the edit queued the
            // record for sending.
            Assert.True(await _app.WaitUntil(async () => (await SyncSetup.OnServer(_app, weir))?.Polygons.SingleOrDefault()?.Geopath.Any(c => c.Latitude == 46.948) == true, 30),
                "the outline was not sent");
        }

        /// <summary>From the tapped record's preview, Edit; the point at the latitude moved in the editor and validated.</summary>
        private async Task MoveInEditor(MapPage page, double latitude, double newLongitude, double newLatitude)
        {
            // Edit in the preview opens the editor as a modal page.
            await MapDriver.Click(_app, FormsData.Descendants(page.FindByName<Frame>("ObjectPreviewFrame")).OfType<Button>().Single(b => b.Text == ResStrings.Edit_Btn));
            Assert.True(await _app.WaitUntil(() => _app.CurrentPage.Navigation.ModalStack.LastOrDefault() is MapWktEditorPage), "the editor is not open");
            var editor = (MapWktEditorPage)_app.CurrentPage.Navigation.ModalStack.Last();
            // Markers are only touched once the editor's view model reports the view active.
            Assert.True(await _app.WaitUntil(() => editor.WktEditorViewModel?.IsViewActive == true));
            var map = editor.FindByName<SelvedexMapControl>("MapControl");
            var menu = editor.FindByName<WktEditorMenu>("ToolbarMenu");
            var editorMap = await MapDriver.NativeMap(_app, map);

            // The vertex is picked by exact latitude; Single fails if none or several markers
            // match.
            await MapDriver.TapMarker(_app, editorMap, editorMap.Markers.Single(m => m.Position.Latitude == latitude));
            // Menu items are tapped by their text: one before the pan, two after it, the last
            // leaving the editor validated.
            await MapDriver.Tap(_app, menu, "\uF044");
            await MapDriver.Pan(_app, editorMap, map, newLongitude, newLatitude);
            await MapDriver.Tap(_app, menu, "\uF00C");
            await MapDriver.Tap(_app, menu, "\uF058");
        }

        [Fact]
        public async Task The_creation_wizard_takes_the_chosen_form_and_the_point_under_the_sight_into_a_new_record()
        {
            var (page, google) = await ShowBridge();
            var map = page.FindByName<SelvedexMapControl>("MapControl");
            // Create in the tools list opens the creation wizard on the map page.
            await MapDriver.Click(_app, (await MapDriver.OpenTools(_app, page)).Children.OfType<Button>().Single(b => b.Text == ResStrings.Create_Btn));
            var wizard = page.FindByName<MapCreationWizard>("CreationWizardFrame");
            var forms = wizard.FindByName<CollectionView>("ListForms");
            Assert.True(await _app.WaitUntil(() => forms.ItemsSource != null), "no forms to choose");
            // Forms are grouped by mandant; the survey form is picked from all groups.
            var survey = ((IEnumerable<MandantFormList>)forms.ItemsSource).SelectMany(g => g).Single(c => c.Form.Id == FormsData.Survey);
            await _app.OnMain(() =>
            {
                forms.SelectedItem = survey;
                return Task.CompletedTask;
            });
            // The editor view model appearing on the map shows the wizard moved on to placing the
            // point.
            Assert.True(await _app.WaitUntil(() => map.WktEditorViewModel != null), "the wizard did not go on to the map");

            await MapDriver.Pan(_app, google, map, 7.445, 46.955);
            // The point under the map's centre after the pan is confirmed.
            await MapDriver.Tap(_app, wizard.FindByName<WktEditorMenu>("WktEditorMenu"), "\uF00C");
            Assert.True(await _app.WaitUntil(() => _app.CurrentPage?.GetType().Name == "FormPage"), "the new record's form is not open");
            var record = ((FormViewModel)_app.CurrentPage.BindingContext).Source;
            Assert.Equal(FormsData.Survey, record.FormDefinitionId);
            // The new record carries the chosen form and the panned-to point, to 6 decimals.
            Assert.Equal((7.445, 46.955), (Math.Round(record.Longitude, 6), Math.Round(record.Latitude, 6)));
            Assert.Null(map.WktEditorViewModel);
            await _app.GoTo("///MapPage", "MapPage");
        }

        /// <summary>The map around the bridges of the forms' data, and what the test stored beside them.</summary>
        private async Task<(MapPage, Android.Gms.Maps.GoogleMap)> ShowBridge(Func<Task> stored = null)
        {
            await FormsData.Load(_app);
            // Extra records are stored before navigation so the map draws them when it appears.
            if (stored != null)
                await stored();
            // The map applies the extent only when it appears, so an open map is left first.
            if (_app.CurrentPage is MapPage)
                await _app.GoTo("///RegisterPage", "RegisterPage");
            await _app.OnMain(() => CrossViewModelLocator.Instance.MapViewModel.MapExtent = new MapExtent(7.42, 46.94, 7.46, 46.97));
            await _app.GoTo("///MapPage", "MapPage");
            var page = (MapPage)_app.CurrentPage;
            var google = await MapDriver.NativeMap(_app, page.FindByName<SelvedexMapControl>("MapControl"));
            // The bridge's marker shows the map has drawn the forms' data.
            Assert.True(await _app.WaitUntil(() => google.Markers.Any(m => m.Title == "Aare bridge")), "the bridge is not on the map");
            return (page, google);
        }
    }
}
