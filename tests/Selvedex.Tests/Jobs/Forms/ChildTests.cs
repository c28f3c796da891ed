/*
 * Drives child records of the bridge record from FormsData. BridgePage loads the data, opens the
 * bridge on a FormPage and waits until adding children is allowed. Control picks a field's control
 * by its number: 50 for defects, 51 for the nested notes, 52 for works and 53 for a field with no
 * creatable form. Commands and taps run on the main thread, and alerts are answered through
 * Answer. Results are read from the listed titles and from stored records and summaries. Every
 * test ends on the map page, so the shared app starts the next test from there.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using LanraVel.Client.Common.Domain;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Client.Common.Views.Form;
using LanraVel.Client.Common.Views.Form.Factory;
using LanraVel.Client.Common.Views.Form.FormFields;
using LanraVel.Client.Common.Views.Form.FormFields.Forms;
using Selvedex.Tests.Support;
using Xamarin.Forms;
using Xunit;
using static Selvedex.Tests.Jobs.Forms.FormsData;

namespace Selvedex.Tests.Jobs.Forms
{
    /// <summary>
    /// Child records added from a record's sub-form field, directly when one form may
    /// be created there, through the form chooser when several may.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class ChildTests
    {
        /// <summary>
        /// These are the ids of the repair form definition and of the bridge's existing "Cracked
        /// deck" defect, as the tests compare them.
        /// </summary>
        private static readonly Guid Repair = new Guid("5f000000-0000-0000-0000-000000000004");
        private static readonly Guid CrackedDeck = new Guid("7e000000-0000-0000-0000-000000000004");
        private readonly AppFixture _app;

        public ChildTests(AppFixture app) => _app = app;

        /// <summary>
        /// Gives the titles of the summaries in the control's LstChildren list. With no items
        /// source yet it gives an empty array, so the waits below keep polling instead of throwing.
        /// </summary>
        private static string[] Children(UnitChildrenForms control) =>
            (control.FindByName<ListView>("LstChildren").ItemsSource as IEnumerable)?.Cast<SelvedexObjectSummary>().Select(s => s.Title).ToArray() ?? new string[0];

        private async Task<FormPage> BridgePage()
        {
            await Load(_app);
            var page = Assert.IsType<FormPage>(await Open(_app, Bridge));
            // Returning only once adding children is allowed keeps the tests from running the add
            // commands too early.
            Assert.True(await _app.WaitUntil(() => page.ViewModel.IsAddChildrenAllowed));
            return page;
        }

        [Fact]
        public async Task A_child_of_the_only_form_a_field_allows_opens_directly_and_is_listed()
        {
            var page = await BridgePage();
            var defects = Control<UnitChildrenForms>(page, 50);
            // The bridge starts with exactly one defect, "Cracked deck".
            Assert.True(await _app.WaitUntil(() => Children(defects).SequenceEqual(new[] { "Cracked deck" })));

            // Field 50 allows only the defect form, so the command opens its FormPage directly,
            // without the chooser.
            await _app.OnMain(() => { defects.AddSubFormCmd.Execute(null); return true; });
            Assert.True(await _app.WaitUntil(() => (_app.CurrentPage as FormPage)?.ViewModel.Source?.FormDefinitionId == Defect));
            var child = (FormPage)_app.CurrentPage;
            await Settled(_app, child);
            // A child created from the bridge has the bridge as both its parent and its root.
            Assert.Equal(Bridge, child.ViewModel.Source.ParentId);
            Assert.Equal(Bridge, child.ViewModel.Source.RootId);
            // Text typed into the defect's field 60 becomes its summary name, which is checked
            // below.
            await _app.OnMain(() => Control<UnitEntry>(child, 60).FindByName<Entry>("EntrySingle").Text = "Missing bolt");

            // Back on the bridge, the new defect is listed and stored under it.
            await _app.OnMain(() => Shell.Current.Navigation.PopAsync());
            // On failure, the message lists the titles shown at that moment.
            Assert.True(await _app.WaitUntil(() => Children(defects).Contains("Missing bolt")), string.Join(", ", Children(defects)));
            // The bridge's stored value for field 50 links the new defect by ValueChildId.
            Assert.Contains(Value(await Stored(Bridge), 50).Values, v => v.ValueChildId == child.ViewModel.Source.Id);
            Assert.Equal("Missing bolt", (await Summary(child.ViewModel.Source.Id)).Name);
            await _app.GoTo("///MapPage", "MapPage");
        }

        [Fact]
        public async Task Several_forms_allowed_are_offered_in_the_form_chooser()
        {
            var page = await BridgePage();
            var works = Control<UnitChildrenForms>(page, 52);

            await _app.OnMain(() => { works.AddSubFormCmd.Execute(null); return true; });
            Assert.True(await _app.WaitUntil(() => _app.CurrentPage is ChooseFormPage));
            var chooser = (ChooseFormPage)_app.CurrentPage;
            // All allowed forms come in one group. The ids are sorted so that the check does not
            // depend on the order of the list.
            var group = Assert.Single(chooser.ViewModel.MandantsForms);
            Assert.Equal(new[] { Defect, Repair }, group.Select(c => c.Form.Id).OrderBy(id => id));

            var list = chooser.FindByName<ListView>("ChooseFormPageLst");
            var alertsBefore = _app.Alerts.Count;
            // Taps the repair form's row in section 0, found by its index in the group.
            await _app.OnMain(() => { list.NotifyRowTapped(0, group.ToList().FindIndex(c => c.Form.Id == Repair), null); return true; });
            // The repair form's list field has no list: the page opens telling the field's error.
            await Answer(_app, alertsBefore, "Urgency: No list defined for this field", true);
            Assert.True(await _app.WaitUntil(() => (_app.CurrentPage as FormPage)?.ViewModel.Source?.FormDefinitionId == Repair));
            await Settled(_app, (FormPage)_app.CurrentPage);
            var repair = ((FormPage)_app.CurrentPage).ViewModel.Source;
            Assert.Equal(Bridge, repair.ParentId);
            // The chooser is no longer in the navigation stack once a form has been chosen.
            Assert.DoesNotContain(await _app.OnMain(() => Shell.Current.Navigation.NavigationStack.ToList()), p => p is ChooseFormPage);
            // The bridge's stored field 52 comes to link the new repair record.
            Assert.True(await _app.WaitUntil(async () => Value(await Stored(Bridge), 52).Values.Any(v => v.ValueChildId == repair.Id)));
            await _app.GoTo("///MapPage", "MapPage");
        }

        [Fact]
        public async Task A_record_the_user_may_only_read_offers_no_adding_or_deleting_of_children()
        {
            await Load(_app);
            var page = Assert.IsType<FormPage>(await Open(_app, new Guid("7e000000-0000-0000-0000-000000000003")));
            // This record opens read-only.
            Assert.True(await _app.WaitUntil(() => page.ViewModel.IsReadOnly));

            var defects = Control<UnitChildrenForms>(page, 50);
            // Neither command can run on a read-only record.
            Assert.False(defects.AddSubFormCmd.CanExecute(null));
            Assert.False(defects.DeleteChildFormCmd.CanExecute(null));
            await _app.GoTo("///MapPage", "MapPage");
        }

        [Fact]
        public async Task A_field_without_a_creatable_form_says_so_and_a_child_is_deleted_only_once_confirmed()
        {
            var page = await BridgePage();

            var alertsBefore = _app.Alerts.Count;
            await _app.OnMain(() => { Control<UnitChildrenForms>(page, 53).AddSubFormCmd.Execute(null); return true; });
            await Answer(_app, alertsBefore, ResStrings.NoFormFound_Msg, true);
            // The alert leaves the bridge page current; no child page opens.
            Assert.Same(page, _app.CurrentPage);

            var defects = Control<UnitChildrenForms>(page, 50);
            Assert.True(await _app.WaitUntil(() => Children(defects).SequenceEqual(new[] { "Cracked deck" })));
            // The row's delete action.
            var delete = await _app.OnMain(() => defects.FindByName<ListView>("LstChildren").TemplatedItems.Cast<ViewCell>()
                .Single(c => ((SelvedexObjectSummary)c.BindingContext).Id == CrackedDeck).ContextActions.Single());
            // The row's single context action is enabled on this editable record.
            Assert.True(delete.IsEnabled);
            alertsBefore = _app.Alerts.Count;
            await _app.OnMain(() => { ((IMenuItemController)delete).Activate(); return true; });
            // Answering false cancels, and after a short pause the defect's summary is still
            // there.
            await Answer(_app, alertsBefore, ResStrings.DeleteObservation_Msg, false);
            await Task.Delay(300);
            Assert.NotNull(await Summary(CrackedDeck));

            alertsBefore = _app.Alerts.Count;
            await _app.OnMain(() => { ((IMenuItemController)delete).Activate(); return true; });
            await Answer(_app, alertsBefore, ResStrings.DeleteObservation_Msg, true);
            // Once the delete is confirmed, both the summary and the stored record of the defect
            // go away.
            Assert.True(await _app.WaitUntil(async () => await Summary(CrackedDeck) == null && await Stored(CrackedDeck) == null));
            Assert.True(await _app.WaitUntil(() => !Children(defects).Contains("Cracked deck")));
            await _app.GoTo("///MapPage", "MapPage");
        }

        [Fact]
        public async Task A_nested_form_is_created_inline_and_saved_with_its_parent()
        {
            var page = await BridgePage();
            // Index 4 is the tab that holds field 51.
            await _app.OnMain(() => page.FindByName<Sharpnado.Tabs.TabHostView>("_tabHostView").SelectedIndex = 4);

            // Opening its tab creates the nested record under the bridge and shows its fields inline.
            var notes = Control<UnitNestedForm>(page, 51);
            Entry note = null;
            // Waits for a visible Entry in the nested form; on failure, the message lists the
            // form's label texts.
            Assert.True(await _app.WaitUntil(() => (note = Descendants(notes).OfType<Entry>().FirstOrDefault(e => e.IsVisible)) != null),
                string.Join("\n", Descendants(notes).OfType<Label>().Select(l => l.Text)));
            // Field 51 holds exactly one value, the id of the nested record created under the
            // bridge.
            var nestedId = Value(page.ViewModel.Source, 51).Values.Single().ValueChildId.Value;
            await _app.OnMain(() => note.Text = "Scour at the north pier");

            // Leaving the page saves the bridge and, with it, the nested record.
            await _app.OnMain(() => Shell.Current.Navigation.PopAsync());
            Assert.True(await _app.WaitUntil(async () => (await Stored(nestedId))?.Fields.Any(f => f.ValueStr == "Scour at the north pier") == true), "nested record not saved");
            // The nested record is stored under the bridge, and the bridge links it in field 51.
            Assert.Equal(Bridge, (await Stored(nestedId)).ParentId);
            Assert.True(await _app.WaitUntil(async () => Value(await Stored(Bridge), 51).Values.Any(v => v.ValueChildId == nestedId)));
            await _app.GoTo("///MapPage", "MapPage");
        }
    }
}
