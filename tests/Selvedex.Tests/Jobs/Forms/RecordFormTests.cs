/*
 * Exercises a record's form page end to end through the shared app. It checks the tabs and the
 * control type built for each field, formulas computed on opening and on editing, read-only rules,
 * saving on leaving the page or on app sleep, and the fallback page for a definition without
 * layout. Fields are addressed by number through the FormsData helpers Control, Value and Field.
 * Values are typed into controls on the main thread, and the saved state is read back with Stored
 * and Summary. Every test starts with Load and ends on the map page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Views.Form;
using LanraVel.Client.Common.Views.Form.Factory;
using LanraVel.Client.Common.Views.Form.FormFields;
using LanraVel.Client.Common.Views.Form.FormFields.Forms;
using LanraVel.Client.Common.Views.Form.FormFields.Interfaces;
using LanraVel.Client.Common.Views.Form.FormFields.List;
using LanraVel.Client.Common.Views.Form.FormFields.Map;
using LanraVel.Client.Common.Views.Form.FormFields.Media;
using LanraVel.Client.Common.Views.Form.FormFields.Media.Pdf;
using Selvedex.Tests.Support;
using Sharpnado.Tabs;
using Xamarin.Forms;
using Xunit;
using static Selvedex.Tests.Jobs.Forms.FormsData;

namespace Selvedex.Tests.Jobs.Forms
{
    /// <summary>
    /// A record opened from the map's shell, its page built by FormFactory, filled in and
    /// saved when the user leaves it or the app goes to sleep.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class RecordFormTests
    {
        private readonly AppFixture _app;

        public RecordFormTests(AppFixture app) => _app = app;

        [Fact]
        public async Task Open_fill_and_save_a_record()
        {
            await Load(_app);
            var page = Assert.IsType<FormPage>(await Open(_app, Bridge));

            // One tab per layout tab, in their order, and each field in the control for its type.
            Assert.Equal(new[] { "General", "Details", "Media", "Location", "Links" },
                page.FindByName<TabHostView>("_tabHostView").Tabs.Cast<FormTabItem>().Select(t => t.Label));
            // The failure message lists the page title, the form title, the form name and the view
            // model's errors, to explain a timeout.
            Assert.True(await _app.WaitUntil(() => page.Title == "Bridge survey"), $"title {page.Title} | {page.ViewModel.FormTitle} | {page.ViewModel.Source.FormName} | {string.Join(",", page.ViewModel.GetErrorMessages())}");
            // Expected field number and control type pairs. Fields 28 and 37 are both buttons, 5
            // and 35 both pickers, and 50 and 52 both children-forms controls.
            var controls = new (int Field, Type Control)[]
            {
                (10, typeof(UnitLabel)), (1, typeof(UnitEntry)), (2, typeof(UnitNumericTextBox)), (5, typeof(UnitPicker)),
                (6, typeof(UnitCheckbox)), (8, typeof(UnitDatePicker)), (9, typeof(UnitTimePicker)), (20, typeof(UnitGroup)),
                (21, typeof(UnitEntry)), (22, typeof(UnitExpanderControl)), (24, typeof(UnitSegmentedControl)),
                (25, typeof(UnitPriorityControl)), (26, typeof(UnitComboBox)), (27, typeof(UnitTreeViewControl)),
                (28, typeof(UnitButton)), (37, typeof(UnitButton)), (29, typeof(UnitWorkflowBar)), (35, typeof(UnitPicker)), (30, typeof(UnitPhotoFormControl)),
                (31, typeof(UnitVoiceRecorder)), (32, typeof(UnitSignatureFormControl)), (33, typeof(UnitPdfMiniaturePanel)),
                (34, typeof(UnitNestedPdfViewer)), (40, typeof(MapCoordinatesControl)), (41, typeof(MapWktControl)),
                (42, typeof(UnitBezugspunkt)), (43, typeof(UnitAxisPicker)), (50, typeof(UnitChildrenForms)), (51, typeof(UnitNestedForm)), (52, typeof(UnitChildrenForms)),
            };
            var built = AllControls(page);
            // Two sequences of "field: type" strings are compared so that a failure shows every
            // mismatch at once. A field with no control shows an empty type name, and
            // SingleOrDefault throws if a field got more than one control.
            Assert.Equal(controls.Select(c => $"{c.Field}: {c.Control.Name}"),
                controls.Select(c => $"{c.Field}: {built.SingleOrDefault(b => b.Source.FormFieldDefinitionId == Field(c.Field))?.GetType().Name}"));

            // Formulas ran on opening: the area from width and length, the elevation from the
            // server's elevation service at the record's position.
            var record = page.ViewModel.Source;
            // Area is width times length. The stored length is 10 and the width is 4 here, so 4 ×
            // 10 gives 40.
            Assert.Equal(40m, Value(record, 4).ValueNum);
            // The elevation arrives asynchronously, so it is awaited and then checked only against
            // a range rather than an exact value.
            Assert.True(await _app.WaitUntil(() => Value(record, 11).ValueNum != null));
            Assert.InRange(Value(record, 11).ValueNum.Value, 500m, 560m);
            // Field 7 stays hidden until the damage switch in field 6 is ticked below.
            Assert.False(Value(record, 7).IsVisible);

            // Read-only rules: the record may be changed, synced and deleted, but the computed
            // area can't be typed in.
            Assert.True(await _app.WaitUntil(() => page.ViewModel.RadialMenuCommands.Contains(page.ViewModel.SyncObservationCommand)));
            Assert.Contains(page.ViewModel.DeleteObservationCommand, page.ViewModel.RadialMenuCommands);
            Assert.True(page.ViewModel.IsAddChildrenAllowed);
            Assert.False(Control<UnitNumericTextBox>(page, 4).IsEnabled);
            Assert.True(Control<UnitEntry>(page, 1).IsEnabled);

            // The user types a title, a new width and ticks "damaged": the area follows and the
            // damage notes appear.
            await _app.OnMain(() =>
            {
                // The entry's Text is set directly, as typing would set it.
                Control<UnitEntry>(page, 1).FindByName<Entry>("EntrySingle").Text = "Aare bridge north";
                var width = Descendants(Control<UnitNumericTextBox>(page, 2)).OfType<Entry>().Single();
                width.Text = "5.5";
                // Raises Completed as pressing enter would; the new area is expected only after
                // this commit.
                width.SendCompleted();
                Control<UnitCheckbox>(page, 6).FindByName<Switch>("Swtch").IsToggled = true;
                return true;
            });
            // 5.5 × 10 = 55.
            Assert.True(await _app.WaitUntil(() => Value(record, 4).ValueNum == 55m), $"area {Value(record, 4).ValueNum}");
            Assert.True(await _app.WaitUntil(() => Value(record, 7).IsVisible && Control<UnitEntry>(page, 7).IsVisible));

            // Leaving the page saves the record, to the local store and the database.
            await _app.OnMain(() => NavigationManager.NavigateBack());
            // The title showing up in the stored record signals that the save has finished; only
            // then are the other fields read.
            Assert.True(await _app.WaitUntil(async () => Value(await Stored(Bridge), 1).ValueStr == "Aare bridge north"), "not saved on leaving");
            var stored = await Stored(Bridge);
            // Fields 2, 3 and 4 are width, length and area as saved, so the computed 55 is stored
            // along with its inputs.
            Assert.Equal(new decimal?[] { 5.5m, 10m, 55m }, new[] { 2, 3, 4 }.Select(f => Value(stored, f).ValueNum));
            Assert.True(Value(stored, 6).ValueBl);
            // The summary's name follows the title field.
            var summary = await Summary(Bridge);
            Assert.Equal("Aare bridge north", summary.Name);
            await _app.GoTo("///MapPage", "MapPage");
        }

        [Fact]
        public async Task A_definition_without_layout_opens_the_rendering_failed_page()
        {
            await Load(_app);

            // BrokenRecord's definition has no layout, so the factory returns the fallback page
            // instead of a FormPage.
            var page = Assert.IsType<FormRenderingFailedPage>(await Open(_app, BrokenRecord));

            Assert.Contains(Descendants(page).OfType<Label>(), l => l.Text?.StartsWith("No layout has been defined") == true);
            await _app.GoTo("///MapPage", "MapPage");
        }

        [Fact]
        public async Task Sleep_saves_the_open_record()
        {
            await Load(_app);
            var page = Assert.IsType<FormPage>(await Open(_app, Bridge));
            Assert.True(await _app.WaitUntil(() => page.Title == "Bridge survey"));
            // The title change is only typed; nothing here navigates away, so any save must come
            // from the sleep below.
            await _app.OnMain(() => Control<UnitEntry>(page, 1).FindByName<Entry>("EntrySingle").Text = "Aare bridge south");

            // Resume sits in finally so a failed assertion cannot leave the app asleep for the
            // later tests in the collection.
            _app.Sleep();
            try
            {
                // Waits up to 10 instead of the default, since the save runs during the sleep
                // transition.
                Assert.True(await _app.WaitUntil(async () => Value(await Stored(Bridge), 1).ValueStr == "Aare bridge south", 10), "not saved on sleep");
                Assert.Equal("Aare bridge south", (await Summary(Bridge)).Name);
            }
            finally
            {
                _app.Resume();
            }
            // After resuming, the form page is still the current page.
            Assert.IsType<FormPage>(_app.CurrentPage);
            await _app.GoTo("///MapPage", "MapPage");
        }

        [Theory]
        [InlineData("7e000000-0000-0000-0000-000000000002")] // at the workflow's end status
        [InlineData("7e000000-0000-0000-0000-000000000003")] // the user may only read it
        public async Task A_record_the_user_may_not_change_opens_read_only(string recordId)
        {
            await Load(_app);
            var page = Assert.IsType<FormPage>(await Open(_app, new Guid(recordId)));

            // IsReadOnly is applied asynchronously after opening, so it is awaited before the
            // other checks.
            Assert.True(await _app.WaitUntil(() => page.ViewModel.IsReadOnly));
            Assert.False(page.ViewModel.IsAddChildrenAllowed);
            Assert.DoesNotContain(page.ViewModel.SyncObservationCommand, page.ViewModel.RadialMenuCommands);
            Assert.True(await _app.WaitUntil(() => !Control<UnitEntry>(page, 1).IsEnabled && !Control<UnitNumericTextBox>(page, 2).IsEnabled));
            Assert.True(Control<UnitEntry>(page, 1).FindByName<Entry>("EntrySingle").IsReadOnly);
            await _app.GoTo("///MapPage", "MapPage");
        }

        [Fact]
        public async Task Plain_fields_take_dates_times_bounded_numbers_and_grouped_entries()
        {
            await Load(_app);
            var page = Assert.IsType<FormPage>(await Open(_app, Bridge));
            Assert.Equal("Survey of the structure", Control<UnitLabel>(page, 10).FindByName<Label>("LblHeader").Text);

            await _app.OnMain(() =>
            {
                Control<UnitDatePicker>(page, 8).FindByName<DatePicker>("DtPicker").Date = new DateTime(2026, 5, 4);
                Control<UnitTimePicker>(page, 9).FindByName<TimePicker>("TmPicker").Time = new TimeSpan(14, 30, 0);
                // The length may not exceed 500 m.
                var length = Descendants(Control<UnitNumericTextBox>(page, 3)).OfType<Entry>().Single();
                // The length is capped at 500, so typing 900 is stored as 500.
                length.Text = "900";
                length.SendCompleted();
                return true;
            });
            // Index 1 is "Details" in the tab order asserted in the first test; fields 21 and 23
            // are set after switching to it.
            await _app.OnMain(() => page.FindByName<TabHostView>("_tabHostView").SelectedIndex = 1);
            await _app.OnMain(() =>
            {
                Control<UnitEntry>(page, 21).FindByName<Entry>("EntrySingle").Text = "R. Keller";
                var spans = Descendants(Control<UnitNumericTextBox>(page, 23)).OfType<Entry>().Single();
                spans.Text = "3";
                spans.SendCompleted();
                return true;
            });
            // Field 21 must be registered as a member of group 20, and field 23 of expander 22.
            Assert.Contains(Control<UnitEntry>(page, 21), Control<UnitGroup>(page, 20).GetAllFields());
            Assert.Contains(Control<UnitNumericTextBox>(page, 23), Control<UnitExpanderControl>(page, 22).GetAllFields());

            await _app.OnMain(() => NavigationManager.NavigateBack());
            Assert.True(await _app.WaitUntil(async () => Value(await Stored(Bridge), 21).ValueStr == "R. Keller"), "not saved");
            var stored = await Stored(Bridge);
            // Only the date part and the time of day of the stored offsets are compared, so the
            // stored offset does not matter.
            Assert.Equal(new DateTime(2026, 5, 4), Value(stored, 8).ValueDtOffset?.Date);
            Assert.Equal(new TimeSpan(14, 30, 0), Value(stored, 9).ValueDtOffset?.TimeOfDay);
            Assert.Equal(500m, Value(stored, 3).ValueNum);
            // The area uses the capped length: 4 × 500 = 2000, where the typed 900 would have
            // given 3600.
            Assert.Equal(2000m, Value(stored, 4).ValueNum);
            Assert.Equal(3m, Value(stored, 23).ValueNum);
            await _app.GoTo("///MapPage", "MapPage");
        }
    }
}
