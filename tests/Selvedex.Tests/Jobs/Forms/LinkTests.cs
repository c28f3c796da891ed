using System;
using System.Linq;
using System.Threading.Tasks;
using LanraVel.Common.Model.FormData;
using LanraVel.Client.Common.Views.Form.Factory;
using LanraVel.Client.Common.Views.Form.FormFields.Forms;
using LanraVel.Client.Common.Views.List;
using Selvedex.Tests.Support;
using Xamarin.Forms;
using Xunit;
using static Selvedex.Tests.Jobs.Forms.FormsData;

namespace Selvedex.Tests.Jobs.Forms
{
    /// <summary>
    /// The parent link of a record: unlinked, linked to a chosen parent, and to a parent
    /// created for it.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class LinkTests
    {
        private static readonly Guid CrackedDeck = new Guid("7e000000-0000-0000-0000-000000000004");
        private readonly AppFixture _app;

        public LinkTests(AppFixture app) => _app = app;

        private static bool Lists(SelvedexObjectModel parent, Guid child) => Value(parent, 50).Values.Any(v => v.ValueChildId == child);

        [Fact]
        public async Task Parent_link_is_unlinked_then_chosen_then_created()
        {
            await Load(_app);
            var page = Assert.IsType<FormPage>(await Open(_app, CrackedDeck));
            var link = Control<UnitParentForm>(page, 61);
            Assert.True(await _app.WaitUntil(() => link.ParentObjectSummary?.Title == "Aare bridge"));
            Assert.False(link.IsAddLinkToParentVisible);

            // Unlink: the parent no longer lists the defect, which becomes a root of its own.
            await _app.OnMain(() => { link.DeleteParentFormLinkCmd.Execute(null); return true; });
            Assert.True(await _app.WaitUntil(async () => (await Stored(CrackedDeck)).ParentId == null && !Lists(await Stored(Bridge), CrackedDeck)
                                                        && (await Summary(CrackedDeck)).ParentId == null));
            Assert.Equal(CrackedDeck, (await Stored(CrackedDeck)).RootId);
            Assert.True(await _app.WaitUntil(() => link.ParentObjectSummary == null && link.IsAddLinkToParentVisible));

            // Link: the user picks a bridge among those of the parent form.
            await _app.OnMain(() => { link.AddParentFormCmd.Execute(null); return true; });
            Assert.True(await _app.WaitUntil(() => _app.CurrentPage is ParentSelectionPage selection && selection.ViewModel.FilteredObjectList?.Count >= 3));
            var selection = (ParentSelectionPage)_app.CurrentPage;
            Assert.True(selection.ViewModel.CanCreateNewObject);
            var alertsBefore = _app.Alerts.Count;
            await _app.OnMain(() =>
            {
                selection.FindByName<ListView>("Lst").NotifyRowTapped(0, selection.ViewModel.FilteredObjectList.ToList().FindIndex(s => s.Id == Bridge), null);
                return true;
            });
            // Two of the bridge's fields may hold defects: the app says which one it chose.
            await Answer(_app, alertsBefore, "'Defects' was chosen", true);
            Assert.True(await _app.WaitUntil(async () => (await Stored(CrackedDeck)).ParentId == Bridge && Lists(await Stored(Bridge), CrackedDeck)));
            Assert.True(await _app.WaitUntil(() => _app.CurrentPage == page));

            // Or creates the parent: a new bridge record opens, holding the defect.
            await _app.OnMain(() => { link.DeleteParentFormLinkCmd.Execute(null); return true; });
            Assert.True(await _app.WaitUntil(async () => (await Stored(CrackedDeck)).ParentId == null && link.IsAddLinkToParentVisible));
            await _app.OnMain(() => { link.AddParentFormCmd.Execute(null); return true; });
            Assert.True(await _app.WaitUntil(() => _app.CurrentPage is ParentSelectionPage));
            selection = (ParentSelectionPage)_app.CurrentPage;
            alertsBefore = _app.Alerts.Count;
            await _app.OnMain(() => { selection.ViewModel.CreateNewObjectCmd.Execute(null); return true; });
            await Answer(_app, alertsBefore, "'Defects' was chosen", true);
            Assert.True(await _app.WaitUntil(() => (_app.CurrentPage as FormPage)?.ViewModel.Source?.FormDefinitionId == Survey));
            // The new bridge has no position yet, so its elevation can't be found: the page says so.
            await Answer(_app, alertsBefore, "Elevation: ", true);
            await Settled(_app, (FormPage)_app.CurrentPage);
            var created = ((FormPage)_app.CurrentPage).ViewModel.Source.Id;
            Assert.True(await _app.WaitUntil(async () => (await Stored(CrackedDeck))?.ParentId == created && Lists(await Stored(created), CrackedDeck)));
            Assert.DoesNotContain(_app.OnMain(() => Shell.Current.Navigation.NavigationStack.ToList()).Result, p => p is ParentSelectionPage);
            await _app.GoTo("///MapPage", "MapPage");
        }
    }
}
