/*
 * Drives the choice-list fields of the bridge record through their own controls, then checks the
 * values in the open record and, after the page is popped, in the local store. Load resets the
 * data and Open shows the form page. Each pick runs through _app.OnMain because controls are
 * touched on the main thread. WaitUntil polls for effects that arrive later, such as the tree
 * selection page closing or the server-filled lists loading. Fields are addressed by number, which
 * Field in FormsData maps to definition ids.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using LanraVel.Client.Common.Views.Controls;
using LanraVel.Client.Common.Models.TreeView;
using LanraVel.Client.Common.Views.Form.Factory;
using LanraVel.Client.Common.Views.Form.FormFields;
using LanraVel.Client.Common.Views.Form.FormFields.List;
using LanraVel.Common.Model.FormDefinition.List;
using Selvedex.Tests.Support;
using Sharpnado.Tabs;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.TreeView;
using Xamarin.Forms;
using Xunit;
using static Selvedex.Tests.Jobs.Forms.FormsData;

namespace Selvedex.Tests.Jobs.Forms
{
    /// <summary>
    /// Choice lists picked as a user does, static ones and those the server fills for the
    /// record's position.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class ChoiceListTests
    {
        private static readonly Guid Poor = new Guid("1c100000-0000-0000-0000-000000000003");
        private static readonly Guid Fair = new Guid("1c100000-0000-0000-0000-000000000002");
        private static readonly Guid Pier = new Guid("1c200000-0000-0000-0000-000000000003");
        private readonly AppFixture _app;

        public ChoiceListTests(AppFixture app) => _app = app;

        /// <summary>
        /// Finds the inner Picker named LstPicker inside the field's UnitPicker; setting its
        /// SelectedIndex takes the same path as a user's pick.
        /// </summary>
        private static Picker Picker(FormPage page, int field) => Control<UnitPicker>(page, field).FindByName<Picker>("LstPicker");

        /// <summary>
        /// English names of the items bound to a picker, in display order, so Array.IndexOf can
        /// turn a name into the index to select.
        /// </summary>
        private static string[] Choices(Picker picker) => picker.ItemsSource.Cast<ListItemModel>().Select(i => i.NameEn).ToArray();

        [Fact]
        public async Task Choices_are_picked_from_static_and_server_lists()
        {
            await Load(_app);
            var page = Assert.IsType<FormPage>(await Open(_app, Bridge));

            // Static lists: a picker on the first tab, then on the second a segmented control, a
            // combo box and a tree view.
            await _app.OnMain(() => Picker(page, 5).SelectedIndex = Array.IndexOf(Choices(Picker(page, 5)), "Poor"));
            // The segmented, combo and tree controls sit on the second tab, so the tab host is
            // switched to index 1 before they are looked up.
            await _app.OnMain(() => page.FindByName<TabHostView>("_tabHostView").SelectedIndex = 1);
            await _app.OnMain(() =>
            {
                ((IButtonController)Control<UnitSegmentedControl>(page, 24).FindByName<SegmentedControl>("SegmentedControl").Children.OfType<Button>().ElementAt(1)).SendClicked();
                // The combo box is set by item identity taken from its own data source; Single
                // fails if Poor is absent or appears twice.
                var combo = Control<UnitComboBox>(page, 26).FindByName<SfComboBox>("ComboBox");
                combo.SelectedItem = combo.DataSource.Cast<ListItemModel>().Single(i => i.Id == Poor);
                ((TapGestureRecognizer)Control<UnitTreeViewControl>(page, 27).GestureRecognizers.Concat(Descendants(Control<UnitTreeViewControl>(page, 27)).OfType<View>().SelectMany(v => v.GestureRecognizers))
                    .OfType<TapGestureRecognizer>().First()).SendTapped(Control<UnitTreeViewControl>(page, 27));
                // The delegate returns a value only because OnMain is called with one here; the
                // value is not used.
                return true;
            });
            // Tapping the tree control opens a separate selection page, and its tree can only be
            // searched once that page is current.
            Assert.True(await _app.WaitUntil(() => _app.CurrentPage is UnitTreeViewSelectionPage));
            var tree = ((UnitTreeViewSelectionPage)_app.CurrentPage).FindByName<SfTreeView>("SfTreeView");
            await _app.OnMain(() =>
            {
                // Takes the view bound to the Pier item that carries a gesture recognizer, since
                // only such a view can be tapped; Descendants walks the tree depth first.
                var pier = Descendants(tree).OfType<View>().First(v => (v.BindingContext as TreeViewListItem)?.Item.Id == Pier && v.GestureRecognizers.Any());
                ((TapGestureRecognizer)pier.GestureRecognizers[0]).SendTapped(pier);
                return true;
            });
            // Choosing the node closes the selection page and returns to the form page.
            Assert.True(await _app.WaitUntil(() => _app.CurrentPage == page));
            var record = page.ViewModel.Source;
            // Each single-choice field must hold exactly one value; Single fails the test on none
            // or on several.
            Assert.Equal(Poor, Value(record, 5).Values.Single().ValueListItemId);
            Assert.Equal(Fair, Value(record, 24).Values.Single().ValueListItemId);
            Assert.Equal(Poor, Value(record, 26).Values.Single().ValueListItemId);
            // The tree field's value is polled rather than read at once, because it arrives after
            // the selection page closes.
            Assert.True(await _app.WaitUntil(() => Value(record, 27).Values.SingleOrDefault()?.ValueListItemId == Pier));

            // Server lists: the rivers near the record from Wassernetz, the owners from the
            // server's external list, marked as found by position.
            Assert.True(await _app.WaitUntil(() => Choices(Picker(page, 35)).Contains("(GEO) 12 - Aare")), string.Join(", ", Choices(Picker(page, 35))));
            // Checked only after the Aare entry has appeared, so the list has loaded and the
            // missing Sense entry is meaningful.
            Assert.DoesNotContain("(GEO) 40 - Sense", Choices(Picker(page, 35)));
            Assert.True(await _app.WaitUntil(() => Choices(Picker(page, 36)).Contains("(GEO) Canton of Bern")), string.Join(", ", Choices(Picker(page, 36))));
            await _app.OnMain(() => Picker(page, 36).SelectedIndex = Array.IndexOf(Choices(Picker(page, 36)), "(GEO) Canton of Bern"));
            // A pick from a server list is kept as an external code, not as a list item id.
            Assert.True(await _app.WaitUntil(() => Value(record, 36).Values.SingleOrDefault()?.ValueExternalCode == "BE"));

            // After the page is popped, the local store is polled until the owner's external key
            // is there.
            await _app.OnMain(() => Shell.Current.Navigation.PopAsync());
            Assert.True(await _app.WaitUntil(async () => Value(await Stored(Bridge), 36).Values.Any(v => v.ValueExternalKey == "BE")));
            var stored = await Stored(Bridge);
            // Compares the four static picks, in field order 5, 24, 26, 27, with what the store
            // kept.
            Assert.Equal(new Guid?[] { Poor, Fair, Poor, Pier }, new[] { 5, 24, 26, 27 }.Select(f => Value(stored, f).Values.Single().ValueListItemId));
            // Ends on the map page so the next test in the shared app collection starts from
            // there.
            await _app.GoTo("///MapPage", "MapPage");
        }
    }
}
