/*
 * Exercises two kinds of record list opened from the flyout. The observations list is loaded,
 * searched, refreshed, has its rows deleted only where the user holds the permission, and has a
 * row opened. A form's objects list is ordered by distance from the map extent, or by title when
 * its records have no position. Each test first calls Load so the records come from the data
 * files. It then drives the list controls on the main thread and ends on the map page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using LanraVel.Client.Common.Domain;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Common.ViewModels.List;
using LanraVel.Client.Common.Views.Form.Factory;
using LanraVel.Client.Common.Views.List;
using Selvedex.Tests.Support;
using Unit.Common.Model.Map;
using Xamarin.Forms;
using Xunit;
using static Selvedex.Tests.Jobs.Forms.FormsData;

namespace Selvedex.Tests.Jobs.Forms
{
    /// <summary>
    /// The lists of records the flyout opens, searched, refreshed and tapped open.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class ListTests
    {
        private static readonly Guid CrackedDeck = new Guid("7e000000-0000-0000-0000-000000000004");
        private static readonly Guid LooseRailing = new Guid("7e000000-0000-0000-0000-000000000005");
        private readonly AppFixture _app;

        public ListTests(AppFixture app) => _app = app;

        /// <summary>
        /// Titles of the rows bound to a list, or an empty array while nothing is bound, so waits
        /// can poll it before loading ends.
        /// </summary>
        private static string[] Titles(ListView list) => (list.ItemsSource?.Cast<SelvedexObjectSummary>() ?? Enumerable.Empty<SelvedexObjectSummary>()).Select(s => s.Title).ToArray();

        [Fact]
        public async Task Observations_list_loads_searches_opens_and_deletes_with_confirmation()
        {
            await Load(_app);
            await _app.GoTo("///ObservationsListPage", "ObservationsListPage");
            var page = (ObservationsListPage)_app.CurrentPage;
            var list = page.FindByName<ListView>("Lst");

            // Records of forms without a menu entry, the latest first; the bridges have their own list
            // (the roof inspection's records come back from the server once the roof tests sent them).
            Assert.True(await _app.WaitUntil(() => Titles(list).Contains("Loose railing")));
            // Except removes titles that other tests may leave and keeps the order of the rest, so
            // this checks both which rows are there and that the latest comes first.
            Assert.Equal(new[] { "Loose railing", "Cracked deck" }, Titles(list).Except(new[] { "Broken", "Main roof" }));

            // Typing in the search bar filters the list once the user stops typing.
            await _app.OnMain(() => page.FindByName<SearchBar>("Search").Text = "RAIL");
            // The filter applies after a pause in typing, so this waits up to five seconds; RAIL
            // matching "Loose railing" shows the search ignores case.
            Assert.True(await _app.WaitUntil(() => Titles(list).SequenceEqual(new[] { "Loose railing" }), 5));
            await _app.OnMain(() => page.FindByName<SearchBar>("Search").Text = "");
            // After the search is cleared, a refresh reloads the full list, and IsBusy turning
            // false marks the end of that reload.
            await _app.OnMain(() => { page.ViewModel.RefreshCommand.Execute(null); return true; });
            Assert.True(await _app.WaitUntil(() => Titles(list).Length >= 2 && !page.ViewModel.IsBusy, 5));

            // Deleting is offered only where the user holds the delete permission, and asks first.
            var cells = await _app.OnMain(() => list.TemplatedItems.Cast<ViewCell>().ToList());
            // Each row has exactly one context action, and its IsEnabled tells whether the user
            // may delete that record.
            var railing = cells.Single(c => ((SelvedexObjectSummary)c.BindingContext).Id == LooseRailing).ContextActions.Single();
            var deck = cells.Single(c => ((SelvedexObjectSummary)c.BindingContext).Id == CrackedDeck).ContextActions.Single();
            Assert.False(railing.IsEnabled);
            Assert.True(deck.IsEnabled);

            // Alerts are counted before each activation so that Answer only considers the alert
            // this delete raises.
            var alertsBefore = _app.Alerts.Count;
            await _app.OnMain(() => { ((IMenuItemController)deck).Activate(); return true; });
            // After a refusal, the short delay gives a wrongly started delete time to show before
            // the summary is checked.
            await Answer(_app, alertsBefore, ResStrings.DeleteObservation_Msg, false);
            await Task.Delay(300);
            Assert.NotNull(await Summary(CrackedDeck));

            alertsBefore = _app.Alerts.Count;
            await _app.OnMain(() => { ((IMenuItemController)deck).Activate(); return true; });
            await Answer(_app, alertsBefore, ResStrings.DeleteObservation_Msg, true);
            // Confirming removes both the database summary and the local-store record; both are
            // polled because the delete finishes asynchronously.
            Assert.True(await _app.WaitUntil(async () => await Summary(CrackedDeck) == null && await Stored(CrackedDeck) == null));
            Assert.True(await _app.WaitUntil(() => !Titles(list).Contains("Cracked deck")));

            // Tapping a row opens its record.
            await _app.OnMain(() => { list.NotifyRowTapped(0, Array.IndexOf(Titles(list), "Loose railing"), null); return true; });
            // A row tap navigates to the record's form page; Settled waits for it to finish
            // appearing before the test leaves.
            Assert.True(await _app.WaitUntil(() => (_app.CurrentPage as FormPage)?.ViewModel.Source?.Id == LooseRailing));
            await Settled(_app, (FormPage)_app.CurrentPage);
            await _app.GoTo("///MapPage", "MapPage");
        }

        [Fact]
        public async Task Objects_list_of_a_form_menu_is_sorted_by_distance_or_by_title()
        {
            await Load(_app);
            var locator = CrossViewModelLocator.Instance;
            // The menu is loaded first so the form's entry and its title exist before its list is
            // opened.
            await _app.OnMain(() => locator.AppShellViewModel.LoadMenuAsync());

            // The flyout's entry for the bridge form: its geolocated records, the nearest to the
            // map's centre first.
            await _app.OnMain(() => NavigationManager.NavigateToFormListPage(Survey));
            Assert.True(await _app.WaitUntil(() => _app.CurrentPage is ImportedObjectsListPage));
            var page = (ImportedObjectsListPage)_app.CurrentPage;
            var list = page.FindByName<ListView>("Lst");
            Assert.Equal("Bridges", page.Title);
            await _app.OnMain(() =>
            {
                // Distances are measured from this small extent's centre, which puts the Aare
                // bridge 8 m away and first in the list.
                locator.MapViewModel.MapExtent = new MapExtent(7.437, 46.950, 7.440, 46.952);
                page.ViewModel.RefreshCommand.Execute(null);
                return true;
            });
            // Only the first three titles are checked because other records may follow them; on
            // failure the message lists the actual order.
            Assert.True(await _app.WaitUntil(() => Items(list).Select(i => i.Title).Take(3).SequenceEqual(new[] { "Aare bridge", "Old mill bridge", "Rail bridge" })),
                string.Join(", ", Items(list).Select(i => i.Title)));
            Assert.Equal("8 m", Items(list)[0].Distance);

            // A tap opens the record.
            await _app.OnMain(() => { list.NotifyRowTapped(0, 1, null); return true; });
            // Row index 1 is the Old mill bridge, following the order asserted above.
            Assert.True(await _app.WaitUntil(() => (_app.CurrentPage as FormPage)?.ViewModel.Source?.Name == "Old mill bridge"));
            await Settled(_app, (FormPage)_app.CurrentPage);

            // Records of a form without position come by title.
            await _app.GoTo($"///ImportedObjectsListPage?FormIds={Defect}&PageTitle=Defects", "ImportedObjectsListPage");
            // Defect records have no position, so they come sorted by title and carry no distance.
            Assert.True(await _app.WaitUntil(() => Items(list).Select(i => i.Title).SequenceEqual(new[] { "Cracked deck", "Loose railing" })));
            Assert.All(Items(list), i => Assert.Null(i.Distance));
            await _app.GoTo("///MapPage", "MapPage");
        }

        /// <summary>
        /// Rows of the objects list as their item view models, or an empty array while nothing is
        /// bound.
        /// </summary>
        private static ImportedObjectListItemViewModel[] Items(ListView list) =>
            (list.ItemsSource?.Cast<ImportedObjectListItemViewModel>() ?? Enumerable.Empty<ImportedObjectListItemViewModel>()).ToArray();
    }
}
