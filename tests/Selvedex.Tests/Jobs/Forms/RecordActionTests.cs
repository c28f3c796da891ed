/*
 * Drives a record form's radial-menu commands and field buttons through the shared app fixture and
 * checks their visible effects. The navigate command, once its confirmation is accepted, writes a
 * geo launcher line to the app output. The show-on-map command switches to the map page with the
 * bridge selected and its position inside the map extent. The history command opens a popup of
 * labels. Each test loads the data with Load, opens a record with Open, runs commands on the main
 * thread through OnMain, and ends on the map page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Common.Views.Form;
using LanraVel.Client.Common.Views.Form.Factory;
using LanraVel.Client.Common.Views.Form.FormFields;
using Selvedex.Tests.Support;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;
using Xunit;
using static Selvedex.Tests.Jobs.Forms.FormsData;

namespace Selvedex.Tests.Jobs.Forms
{
    /// <summary>
    /// A record's radial menu shows it on the map, navigates there with the device's
    /// maps app, and shows its history.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class RecordActionTests
    {
        /// <summary>
        /// Same id as the second case of the map theory, so the history test and that case open the
        /// same record.
        /// </summary>
        private static readonly Guid CrackedDeck = new Guid("7e000000-0000-0000-0000-000000000004");
        private readonly AppFixture _app;

        /// <summary>
        /// xUnit passes in the collection's shared fixture, so every test here drives one running
        /// app and must leave it where the next test expects it.
        /// </summary>
        public RecordActionTests(AppFixture app) => _app = app;

        /// <summary>
        /// Both cases expect the same geo query and the same selected object, Bridge, so a record
        /// without a position of its own is resolved to its bridge's coordinates.
        /// </summary>
        [Theory]
        [InlineData("7e000000-0000-0000-0000-000000000001")] // the bridge, at its own position
        [InlineData("7e000000-0000-0000-0000-000000000004")] // a defect without one, at its bridge's
        public async Task Show_on_map_and_navigate_there_after_confirmation(string recordId)
        {
            await Load(_app);
            var page = Assert.IsType<FormPage>(await Open(_app, new Guid(recordId)));

            // Counts are taken before acting so that later waits and Skip calls look only at
            // alerts and output lines this command produced, not at those left by earlier tests.
            var alertsBefore = _app.Alerts.Count;
            var outputBefore = _app.Output.Count;
            await _app.OnMain(() => { page.ViewModel.NavigateToCommand.Execute(null); return true; });
            // The launcher line is expected only after the confirmation alert is accepted with
            // true.
            await Answer(_app, alertsBefore, ResStrings.ConfirmNavigateToAction_Msg, true);
            // The query holds latitude then longitude, joined by a URL-encoded comma:
            // "46.951%2C7.4386" is 46.951,7.4386.
            Assert.True(await _app.WaitUntil(() => _app.Output.Skip(outputBefore).Contains("Launcher: open geo:0,0?q=46.951%2C7.4386")));

            alertsBefore = _app.Alerts.Count;
            await _app.OnMain(() => { page.ViewModel.DisplayOnMapCommand.Execute(null); return true; });
            await Answer(_app, alertsBefore, ResStrings.ConfirmShowOnMapAction_Msg, true);
            // Compared by type name as a string, with the null-conditional guarding the moment
            // when no page is current.
            Assert.True(await _app.WaitUntil(() => _app.CurrentPage?.GetType().Name == "MapPage"));
            var map = CrossViewModelLocator.Instance.MapViewModel;
            Assert.Equal(Bridge, map.SelectedObject.Id);
            // The extent is widened by 1e-9 on each side so that a point lying exactly on an edge
            // still passes despite floating-point rounding; X holds the longitude from the geo
            // query, Y the latitude.
            Assert.InRange(7.4386, map.MapExtent.MinX - 1e-9, map.MapExtent.MaxX + 1e-9);
            Assert.InRange(46.951, map.MapExtent.MinY - 1e-9, map.MapExtent.MaxY + 1e-9);
        }

        [Fact]
        public async Task History_shows_the_record_dates_and_the_form_version()
        {
            await Load(_app);
            var page = Assert.IsType<FormPage>(await Open(_app, CrackedDeck));

            await _app.OnMain(() => { page.ViewModel.HistoryCommand.Execute(null); return true; });
            ContentPage popup = null;
            // The assignment inside the lambda keeps the found popup for the later steps;
            // LastOrDefault takes the most recently pushed modal page whose content is a
            // PopupView.
            Assert.True(await _app.WaitUntil(() => (popup = Shell.Current.Navigation.ModalStack.OfType<ContentPage>().LastOrDefault(p => p.Content is PopupView)) != null));
            var texts = Descendants(popup).OfType<Label>().Select(l => l.Text).ToList();
            // The expected text is the creation time, with its +2 h offset converted to the test
            // machine's local time and formatted as short date, " - ", short time, so it follows
            // that machine's time zone and culture.
            var created = new DateTimeOffset(2026, 5, 4, 10, 0, 0, TimeSpan.FromHours(2)).LocalDateTime;
            Assert.Contains(created.ToShortDateString() + " - " + created.ToShortTimeString(), texts);
            // Only the "v1 (" prefix is checked, so the rest of the version label may vary.
            Assert.Contains(texts, t => t?.StartsWith("v1 (") == true);
            Assert.False(page.ViewModel.IsRadialMenuOpen);

            // Closed by its close mark or accept button.
            await _app.OnMain(() =>
            {
                // The popup is closed by its first Button if it has one, otherwise by the first
                // view carrying a tap recognizer. SendClicked and SendTapped raise the same events
                // a user's tap would.
                var close = Descendants(popup).OfType<Button>().FirstOrDefault();
                if (close != null)
                    ((IButtonController)close).SendClicked();
                else
                {
                    var mark = Descendants(popup).OfType<View>().First(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
                    mark.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(mark);
                }
                return true;
            });
            // Waits until the popup has left the modal stack before the page is settled and
            // navigation starts.
            Assert.True(await _app.WaitUntil(() => !Shell.Current.Navigation.ModalStack.Contains(popup)));
            await Settled(_app, page);
            await _app.GoTo("///MapPage", "MapPage");
        }

        [Fact]
        public async Task Button_copies_field_values_and_another_record_pastes_them()
        {
            await Load(_app);
            var oldMill = new Guid("7e000000-0000-0000-0000-000000000002");
            // Local helper that returns the inner Button, named "Button", of the UnitButton
            // control for a field number.
            Button Button(FormPage page, int field) => Control<UnitButton>(page, field).FindByName<Button>("Button");

            // Nothing copied yet: pasting says so.
            var page = Assert.IsType<FormPage>(await Open(_app, Bridge));
            var outputBefore = _app.Output.Count;
            // Field 37's button is pressed before anything has been copied, so only the
            // empty-clipboard toast is expected.
            await _app.OnMain(() => { ((IButtonController)Button(page, 37)).SendClicked(); return true; });
            Assert.True(await _app.WaitUntil(() => _app.Output.Skip(outputBefore).Contains("[toast] Clipboard is empty, nothing to paste!")));

            // outputBefore is not moved on, so this search also covers the lines written by the
            // first click.
            await _app.OnMain(() => { ((IButtonController)Button(page, 28)).SendClicked(); return true; });
            Assert.True(await _app.WaitUntil(() => _app.Output.Skip(outputBefore).Contains("[toast] Values copied to clipboard")));

            await _app.GoTo("///MapPage", "MapPage");

            // A new bridge takes the copied title and width (it has no position yet, so no
            // elevation: the page says so).
            var alertsBefore = _app.Alerts.Count;
            // Creates a new record through the same calls the app makes: a creation context,
            // completed with Survey and the first mandant of the current user, then a form page
            // built from it and navigated to.
            await _app.OnMain(async () =>
            {
                var context = await LanraVel.Client.Common.Domain.Manager.Data.FormDataManager.Instance.GetNewObjectCreationContext();
                context.CompleteNewObjectCreationContext(Survey, LanraVel.Client.Common.Domain.Manager.UserManager.Instance.MyUser.Mandants[0].Id);
                await LanraVel.Client.Common.Domain.Manager.NavigationManager.NavigateToFormPage(await FormFactory.Instance.CreateFormPage(context));
            });
            // The new record is recognised as a FormPage whose source id is neither the copied
            // Bridge nor oldMill.
            Assert.True(await _app.WaitUntil(() => (_app.CurrentPage as FormPage)?.ViewModel.Source?.Id is Guid id && id != Bridge && id != oldMill));
            page = (FormPage)_app.CurrentPage;
            // The new record's missing-elevation alert is answered before the page is settled and
            // the paste is tried.
            await Answer(_app, alertsBefore, "Elevation: ", true);
            await Settled(_app, page);
            await _app.OnMain(() => { ((IButtonController)Button(page, 37)).SendClicked(); return true; });
            // The paste lands in field 1 as text and in field 2 as the number 4.
            Assert.True(await _app.WaitUntil(() => Value(page.ViewModel.Source, 1).ValueStr == "Aare bridge" && Value(page.ViewModel.Source, 2).ValueNum == 4m));
            await _app.GoTo("///MapPage", "MapPage");
        }
    }
}
