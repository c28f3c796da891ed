/*
 * Drives the shell's flyout the way a user would and checks where each choice leads. Each test
 * reads the live shell from Application.Current. It picks rows through
 * IShellController.OnFlyoutItemSelected on the main thread, then polls the fixture's current page
 * until the page's type name matches. The form test puts two form definitions into the local
 * store, reloads the form cache and the shell view model's menu, and checks where the new entries
 * sit. In a finally block it deletes the forms and reloads again, so later tests in the collection
 * see the menu without them. The header test builds its own copy of the flyout header from the
 * template and fires that copy's tap recognisers directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LanraVel.Client.Common.Domain.Manager.FormDefinition;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Services;
using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Common.Views.Common;
using LanraVel.Client.Common.Views.Navigation;
using LanraVel.Client.Common.Views.Navigation.Templates;
using LanraVel.Common.Model.Common;
using LanraVel.Common.Model.FormDefinition;
using Selvedex.Tests.Support;
using Xamarin.Forms;
using Xunit;

namespace Selvedex.Tests.Jobs.StartUp
{
    /// <summary>
    /// The flyout menu (N1, N2) as the Shell's flyout uses it: rows picked, the header's sync
    /// glyph and logo tapped.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class FlyoutMenuTests
    {
        /// <summary>
        /// Shared by every test in the collection. It gives main-thread execution (OnMain), polling
        /// with a timeout in seconds (WaitUntil), the current page and navigation helpers.
        /// </summary>
        private readonly AppFixture _app;

        public FlyoutMenuTests(AppFixture app) => _app = app;

        /// <summary>
        /// Read again on every use, so it always gives the current main page. The cast throws if
        /// the main page is not an AppShell.
        /// </summary>
        private static AppShell Shell => (AppShell)Application.Current.MainPage;

        [Fact]
        public async Task Each_static_entry_opens_its_page_and_the_header_rows_are_disabled()
        {
            var selector = (FlyoutItemTemplateSelector)Shell.ItemTemplate;
            // Header rows are the shell items routed "Header". There must be exactly three, each
            // drawn with the selector's header template and not enabled.
            var headers = Shell.Items.Where(i => i.Route == "Header").ToList();
            Assert.Equal(3, headers.Count);
            foreach (var header in headers)
            {
                Assert.Same(selector.NavigationHeaderTemplate, selector.SelectTemplate(header, Shell));
                Assert.False(header.IsEnabled);
            }

            var expected = new[]
            {
                "MapPage", "ImportedObjectsListPage", "ObservationsListPage", "SettingsPage", "ImportObjectsPage",
                "OfflineMapsPage", "RegisterPage", "UserGuidePage", "ContactPage", "LegalInfoPage",
            };
            // The rows the flyout lists, less the headers, the routes that have no title and the
            // entries of forms that other tests have left in the cache.
            var menu = CrossViewModelLocator.Instance.AppShellViewModel;
            // Titles of the menu entries built from cached form definitions. Rows with these
            // titles are dropped below, so only the fixed entries are counted whatever earlier
            // tests cached.
            var formEntries = menu.MainCategoryExtraMenuItems.Concat(menu.AboutCategoryExtraMenuItems).Select(m => m.Name).ToList();
            // GenerateFlyoutGrouping gives the rows in the groups the flyout draws, flattened
            // here. A row's title is the shell item's Title or, for a MenuItem, its Text. Rows
            // with a null or empty title are left out.
            var rows = ((IShellController)Shell).GenerateFlyoutGrouping().SelectMany(g => g)
                .Select(e => (Element: e, Title: (e as BaseShellItem)?.Title ?? (e as MenuItem)?.Text))
                .Where(r => (r.Element as BaseShellItem)?.Route != "Header" && !string.IsNullOrEmpty(r.Title) && !formEntries.Contains(r.Title))
                .Select(r => r.Element)
                .ToList();
            // The ten fixed rows must appear in the same order as the expected page names.
            Assert.Equal(expected.Length, rows.Count);
            for (var i = 0; i < rows.Count; i++)
            {
                // Each row from another page: the map's row from the last one.
                var row = rows[(i + 1) % rows.Count];
                var page = expected[(i + 1) % rows.Count];
                await _app.OnMain(() => { ((IShellController)Shell).OnFlyoutItemSelected(row); return true; });
                // Waits up to 15 s. The message gives the one-based step number and the page that
                // was expected.
                Assert.True(await _app.WaitUntil(() => _app.CurrentPage?.GetType().Name == page, 15), $"row {i + 1} does not open {page}");
            }
        }

        [Fact]
        public async Task Cached_form_definitions_add_one_entry_per_menu_group_and_their_manuals_after_About()
        {
            // Both forms share this menu id and the menu text "Trees", so the menu must merge them
            // into one group entry.
            var menuId = Guid.NewGuid();
            // Only this form has a ManualTranslationId. The test expects one "Trees manual" entry
            // even though both forms carry manual menu text.
            var trees = Form("TRE", "Trees", menuId, manual: true);
            var hedges = Form("HED", "Trees", menuId, manual: false);
            try
            {
                // The steps run in this order so the reloaded cache sees the stored forms and the
                // rebuilt menu sees the reloaded cache.
                await _app.OnMain(async () =>
                {
                    await LocalStoreHandler.Instance.PutObject(trees);
                    await LocalStoreHandler.Instance.PutObject(hedges);
                    await FormDefinitionCacheManager.Instance.LoadFormDefinitionCaches();
                    await CrossViewModelLocator.Instance.AppShellViewModel.LoadMenuAsync();
                    return true;
                });
                // The manual entry appearing among the shell items shows that the rebuilt menu has
                // reached the shell.
                Assert.True(await _app.WaitUntil(() => Shell.Items.Any(i => i.Title == "Trees manual")));

                // One entry for the group, between Observations and the next header; the manual
                // between the About header and the user guide.
                var items = Shell.Items.ToList();
                var group = Assert.Single(items, i => i.Title == "Trees");
                var manual = Assert.Single(items, i => i.Title == "Trees manual");
                var observations = items.IndexOf(items.Single(i => i.Title == Observations));
                // FindIndex searches from Observations onward for the next header. If Observations
                // is at index 4 and that header at index 7, the group must sit at index 5 or 6.
                Assert.InRange(items.IndexOf(group), observations + 1, items.FindIndex(observations, i => i.Route == "Header") - 1);
                // The last of the three headers is the About header.
                var about = items.IndexOf(items.Last(h => h.Route == "Header"));
                Assert.InRange(items.IndexOf(manual), about + 1, items.FindIndex(i => i.Title == ResStrings.UserGuidePage_Ttl) - 1);

                await _app.OnMain(() => { ((IShellController)Shell).OnFlyoutItemSelected(group); return true; });
                Assert.True(await _app.WaitUntil(() => _app.CurrentPage?.GetType().Name == "ImportedObjectsListPage"));
                var list = CrossViewModelLocator.Instance.ImportedObjectListViewModel;
                Assert.True(await _app.WaitUntil(() => list.Title == "Trees"));
                // FormIdsQuery must be the comma-joined ids of both forms. Both sides are sorted,
                // so the order in the query is not tested.
                Assert.Equal(new[] { trees.Id, hedges.Id }.OrderBy(id => id), list.FormIdsQuery.Split(',').Select(Guid.Parse).OrderBy(id => id));

                await _app.OnMain(() => { ((IShellController)Shell).OnFlyoutItemSelected(manual); return true; });
                Assert.True(await _app.WaitUntil(() => _app.CurrentPage?.GetType().Name == "UserGuidePage"));
            }
            finally
            {
                // Runs even after a failed assertion, so no "Trees" entries stay in the store, the
                // cache or the menu for other tests.
                await _app.OnMain(async () =>
                {
                    await LocalStoreHandler.Instance.DeleteObject<FormDefinitionModel>(trees.Id);
                    await LocalStoreHandler.Instance.DeleteObject<FormDefinitionModel>(hedges.Id);
                    await FormDefinitionCacheManager.Instance.LoadFormDefinitionCaches();
                    await CrossViewModelLocator.Instance.AppShellViewModel.LoadMenuAsync();
                    return true;
                });
            }
            // `Title?.StartsWith(...) == true` treats items without a title as not matching.
            Assert.True(await _app.WaitUntil(() => !Shell.Items.Any(i => i.Title?.StartsWith("Trees") == true)));
        }

        [Fact]
        public async Task Header_sync_glyph_starts_a_sync_and_the_logo_double_tap_opens_the_admin_page_for_an_admin_only()
        {
            // CreateContent builds a new header from the template, and the taps below go to this
            // copy. The cast throws if the template's root is not a Grid.
            var header = (Grid)Shell.FlyoutHeaderTemplate.CreateContent();
            var sync = header.Children.OfType<Label>().Single();
            // The logo is the one view inside the BrandBlock whose tap recogniser needs two taps.
            var logo = header.Children.OfType<BrandBlock>().Single().Descendants().OfType<View>()
                .Single(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => t.NumberOfTapsRequired == 2));
            // SendTapped raises the recogniser's Tapped directly, so a single call also fires a
            // recogniser that needs two taps. Single throws if the view has more than one tap
            // recogniser.
            void Tap(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(view);

            // The sync of an unregistered device ends on the register page.
            await _app.GoTo("///MapPage", "MapPage");
            await _app.OnMain(() => { Tap(sync); return true; });
            Assert.True(await _app.WaitUntil(() => _app.CurrentPage?.GetType().Name == "RegisterPage", 15));

            await _app.GoTo("///MapPage", "MapPage");
            // Before an admin device is stored, the double tap must leave the map in place. The
            // 500 ms pause gives a navigation time to happen if one were started.
            await _app.OnMain(() => { Tap(logo); return true; });
            await Task.Delay(500);
            Assert.Equal("MapPage", _app.CurrentPage.GetType().Name);

            // With an approved admin device in the local store, the same tap must open the unit
            // admin page.
            await _app.StoreApprovedDevice(isAdmin: true);
            await _app.OnMain(() => { Tap(logo); return true; });
            Assert.True(await _app.WaitUntil(() => _app.CurrentPage?.GetType().Name == "UnitAdminPage"));
        }

        private static string Observations => ResStrings.Observations_Ttl;

        private static FormDefinitionModel Form(string prefix, string menu, Guid menuId, bool manual) => new FormDefinitionModel
        {
            Prefix = prefix,
            MenuTranslationId = menuId,
            MenuText = new LocalizedItems { new LocalizedItem("en", menu) },
            MenuIcon = 0xf1bb,
            ManualTranslationId = manual ? Guid.NewGuid() : (Guid?)null,
            ManualMenuText = new LocalizedItems { new LocalizedItem("en", menu + " manual") },
        };
    }
}
