using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Domain.Manager.Data;
using LanraVel.Client.Common.Domain.Manager.FormDefinition;
using LanraVel.Client.Common.Services;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.FormDefinition;
using LanraVel.Common.Model.FormDefinition.List;
using LanraVel.Client.Common.Domain;
using LanraVel.Client.Common.Repositories.Interfaces;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Client.Common.Views.Form.Coordinator;
using LanraVel.Client.Common.Views.Form.Factory;
using LanraVel.Client.Common.Views.Form.FormFields.Interfaces;
using Selvedex.Tests.Support;
using Sharpnado.Tabs;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace Selvedex.Tests.Jobs.Forms
{
    /// <summary>
    /// The setup of the record jobs: an approved device, then the form definitions, lists and
    /// records of Data/ (in the shape the server stand-in serves them) stored as the app stores
    /// what the server sends: definitions and lists in the local store, records prepared and
    /// saved as server versions.
    /// </summary>
    public static class FormsData
    {
        public static readonly Guid Survey = new Guid("5f000000-0000-0000-0000-000000000001");
        public static readonly Guid Defect = new Guid("5f000000-0000-0000-0000-000000000002");
        public static readonly Guid Notes = new Guid("5f000000-0000-0000-0000-000000000003");
        public static readonly Guid Broken = new Guid("5f000000-0000-0000-0000-000000000009");
        public static readonly Guid Bridge = new Guid("7e000000-0000-0000-0000-000000000001");
        public static readonly Guid BrokenRecord = new Guid("7e000000-0000-0000-0000-000000000009");

        public static Guid Field(int n) => new Guid($"f1000000-0000-0000-0000-0000000000{n:00}");

        private static readonly JsonSerializerOptions Json = Refit.SystemTextJsonContentSerializer.GetDefaultJsonSerializerOptions();

        private static string Dir([CallerFilePath] string file = null) => Path.Combine(Path.GetDirectoryName(file), "Data");

        private static T Read<T>(string path) => JsonSerializer.Deserialize<T>(File.ReadAllText(path), Json);

        /// <summary>
        /// Stores the device, definitions, lists and records; the records are read again from
        /// the files, so each test starts from them.
        /// </summary>
        public static async Task Load(AppFixture app)
        {
            var server = Path.Combine(Dir(), "server");
            foreach (var file in Directory.GetFiles(server, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(app.ServerDataDir, Path.GetRelativePath(server, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
            await app.StoreApprovedDevice();
            // A sync still running (from the start or an earlier test) may update the form
            // definitions under the ones stored here: it ends first.
            var syncing = typeof(ApplicationManager).GetField("_isStartingSyncing", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            await app.WaitUntil(() => !(bool)syncing.GetValue(ApplicationManager.Instance));
            // Form pages left by an earlier test are let go first, as the shell does once they are
            // gone from its stack.
            var records = Read<List<SelvedexObjectModel>>(Path.Combine(Dir(), "records.json"));
            await app.WaitUntil(() => records.All(r => !FormCoordinator.Instance.IsViewModelOpened(r.Id)), 10);
            await app.OnMain(async () =>
            {
                var mandantId = UserManager.Instance.MyUser.Mandants[0].Id;
                foreach (var file in Directory.GetFiles(Path.Combine(Dir(), "lists")))
                {
                    // As the server serves a list: its source URL names the server.
                    var list = Read<ListModel>(file);
                    list.SourceUrl = list.SourceUrl?.Replace("{SERVER_URL}", app.ServerUrl);
                    await LocalStoreHandler.Instance.PutObject(list);
                }
                foreach (var file in Directory.GetFiles(Path.Combine(Dir(), "forms")))
                {
                    var form = Read<FormDefinitionModel>(file);
                    form.FormMandants.ForEach(m => m.MandantId = mandantId);
                    await LocalStoreHandler.Instance.PutObject(form);
                }
                await FormDefinitionCacheManager.Instance.ReloadCaches();

                foreach (var record in records)
                {
                    record.MandantId = mandantId;
                    // What an earlier test left of the record in memory goes: the files are the start.
                    FormDataManager.Instance.Dispose(record.Id);
                    await FormDataManager.Instance.PrepareUsage(record, false);
                    await FormDataManager.Instance.UpdateLocal(record, true);
                }
                return true;
            });
        }

        /// <summary>Opens a record as a list or the map does, and waits for its page.</summary>
        public static async Task<Page> Open(AppFixture app, Guid recordId)
        {
            await app.GoTo("///MapPage", "MapPage");
            await app.OnMain(() => NavigationManager.NavigateToFormPage(recordId));
            Assert.True(await app.WaitUntil(() => app.CurrentPage?.GetType().Name != "MapPage"), "no page opened");
            if (app.CurrentPage is FormPage page)
                await Settled(app, page);
            else if (recordId != BrokenRecord)
                Assert.Fail(string.Join("\n", Descendants(app.CurrentPage).OfType<Label>().Select(l => l.Text)));
            return app.CurrentPage;
        }

        /// <summary>
        /// Waits until a form page has appeared: its view model refreshed and its tab shown, as a
        /// user sees it before going on.
        /// </summary>
        public static async Task Settled(AppFixture app, FormPage page)
        {
            Assert.True(await app.WaitUntil(() => page.ViewModel?.FormTitle != null
                && page.FindByName<ViewSwitcher>("_viewSwitcher").Children.OfType<FormTabItemView>().First().IsInitialized), "the form page did not appear");
            await Task.Delay(200);
        }

        /// <summary>The control built for a field, wherever it sits on the page.</summary>
        public static T Control<T>(FormPage page, int field) where T : IFormFieldControl =>
            AllControls(page).OfType<T>().Single(c => c.Source.FormFieldDefinitionId == Field(field));

        public static List<IFormFieldControl> AllControls(FormPage page) =>
            page.FindByName<ViewSwitcher>("_viewSwitcher").Children.OfType<FormTabItemView>().SelectMany(v => v.GetAllFields()).ToList();

        /// <summary>The record as the local store holds it.</summary>
        public static Task<SelvedexObjectModel> Stored(Guid recordId) => LocalStoreHandler.Instance.GetObject<SelvedexObjectModel>(recordId);

        /// <summary>The record's summary as the database holds it.</summary>
        public static Task<SelvedexObjectSummary> Summary(Guid recordId) =>
            IoCHelper.Instance.GetInstance<ISelvedexObjectSummaryRepository>().TryGetByIdAsync(recordId);

        public static SelvedexObjectFieldModel Value(SelvedexObjectModel record, int field) =>
            record.Fields.Single(f => f.FormFieldDefinitionId == Field(field));

        /// <summary>Waits for an alert shown after the given count whose title or message holds the text, and answers it.</summary>
        public static async Task Answer(AppFixture app, int shownBefore, string text, bool accept)
        {
            AlertArguments found = null;
            Assert.True(await app.WaitUntil(() => (found = app.Alerts.Skip(shownBefore).FirstOrDefault(a =>
                (a.Title?.Contains(text) ?? false) || (a.Message?.Contains(text) ?? false))) != null), $"no alert \"{text}\"");
            found.SetResult(accept);
        }

        /// <summary>All views below an element, depth first.</summary>
        public static IEnumerable<Element> Descendants(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                yield return child;
                foreach (var below in Descendants(child))
                    yield return below;
            }
        }
    }
}
