/*
 * Tests the data import package flow against a server that serves packages from files this class
 * writes into its data folder. WriteServerData writes each package's JSON, records and media zip
 * once per run and restarts the server. Setup stores an approved device and the package's form,
 * Listed stores a package as awaiting import and reloads the import page's view model, and Leave
 * deletes every stored package and restores the starting device. The tests drive DataImportManager
 * and the view model, count part requests with PartRequests, follow state messages through the
 * messenger, and answer alerts through Answer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Domain.Manager.Data;
using LanraVel.Client.Common.Repositories.Interfaces;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Services;
using LanraVel.Client.Common.Services.Interfaces;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Client.Common.Tools.Messages;
using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Common.ViewModels.UserProfil;
using LanraVel.Common.Model.DataImport;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.FormDefinition;
using LanraVel.Common.Model.User;
using Selvedex.Tests.Support;
using Xamarin.Forms.Internals;
using Xunit;

namespace Selvedex.Tests.Jobs.Import
{
    /// <summary>
    /// Data import packages (I1) from behind the licence: the setup stores an approved device and
    /// the package's form, the server stand-in serves the package from its data folder, and the
    /// import page's view model is driven as its buttons drive it.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class ImportPackageTests
    {
        /// <summary>
        /// Route name whose requests PartRequests records per package, part and attempt.
        /// </summary>
        private const string PartRoute = "DownloadZipPackagePart";
        /// <summary>
        /// Every package refers to FormId and every record's photo field to PhotoFieldId, so the
        /// media paths checked later are MediaFolder/PhotoFieldId/file.
        /// </summary>
        private static readonly Guid FormId = Guid.NewGuid(), PhotoFieldId = Guid.NewGuid();
        /// <summary>
        /// Small payload stored as a photo entry and compared byte for byte after import.
        /// </summary>
        private static readonly byte[] Photo = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 };
        /// <summary>
        /// Static because xUnit creates a new instance for each test, while the server data and its
        /// restart are needed only once per process.
        /// </summary>
        private static bool _serverDataWritten;

        // A package whose zip is a little over one 30 MB part, one with a small zip, one with a
        // zip that is no zip, and one the server does not know.
        private static readonly ImportPackageModel TwoParts = Package("Hydrants Bern"), OnePart = Package("Hydrants Thun"),
            BadZip = Package("Hydrants Biel"), Unknown = Package("Hydrants Chur");

        private readonly AppFixture _app;

        public ImportPackageTests(AppFixture app) => _app = app;

        /// <summary>
        /// ZipSize is left unset here; WriteServerData fills it in from the written file.
        /// </summary>
        private static ImportPackageModel Package(string name) =>
            new ImportPackageModel { Id = Guid.NewGuid(), FormId = FormId, Name = name, Version = 1, LastSyncDate = DateTimeOffset.UtcNow };

        /// <summary>
        /// Each record has one photo field with one value holding a file name, which must match an
        /// entry in the package's media zip.
        /// </summary>
        private static SelvedexObjectModel Record(string name, string photo)
        {
            var record = new SelvedexObjectModel { Id = Guid.NewGuid(), FormDefinitionId = FormId, Name = name };
            var field = new SelvedexObjectFieldModel { Id = Guid.NewGuid(), FormFieldDefinitionId = PhotoFieldId };
            field.Values.Add(new ListItemValueModel { Id = Guid.NewGuid(), ValueStr = photo });
            record.Fields.Add(field);
            return record;
        }

        /// <summary>
        /// The server's data folder: packages/&lt;id&gt;/package.json, objects.json and media.zip
        /// (entries &lt;fieldId&gt;/&lt;file&gt;); the server reads the records when it starts.
        /// </summary>
        private void WriteServerData()
        {
            if (_serverDataWritten)
                return;
            _serverDataWritten = true;
            // Web defaults give camelCase property names, matching what the server is expected to
            // read.
            var json = new JsonSerializerOptions(JsonSerializerDefaults.Web);
            void Write(ImportPackageModel package, Action<ZipArchive> media, params SelvedexObjectModel[] records)
            {
                var dir = Directory.CreateDirectory(Path.Combine(_app.ServerDataDir, "packages", package.Id.ToString())).FullName;
                File.WriteAllText(Path.Combine(dir, "package.json"), JsonSerializer.Serialize(package, json));
                File.WriteAllText(Path.Combine(dir, "objects.json"), JsonSerializer.Serialize(records, json));
                // A null media callback writes plain text under the zip name, which makes
                // unzipping fail for BadZip.
                if (media == null)
                    File.WriteAllText(Path.Combine(dir, "media.zip"), "not a zip");
                else
                    using (var zip = ZipFile.Open(Path.Combine(dir, "media.zip"), ZipArchiveMode.Create))
                        media(zip);
                package.ZipSize = new FileInfo(Path.Combine(dir, "media.zip")).Length;
            }
            void Entry(ZipArchive zip, string name, byte[] content)
            {
                // NoCompression keeps the zip about as large as its content, so the
                // 30,000,100-byte entry pushes TwoParts past one 30 MB part and into parts 0 and
                // 1.
                using (var stream = zip.CreateEntry($"{PhotoFieldId}/{name}", CompressionLevel.NoCompression).Open())
                    stream.Write(content);
            }

            var large = new byte[30_000_100];
            // A fixed seed makes the random bytes the same on every run.
            new Random(13).NextBytes(large);
            Write(TwoParts, zip => { Entry(zip, "p1.jpg", Photo); Entry(zip, "p2.jpg", large); }, Record("H1", "p1.jpg"), Record("H2", "p2.jpg"));
            Write(OnePart, zip => Entry(zip, "p3.jpg", Photo), Record("H3", "p3.jpg"));
            Write(BadZip, null, Record("H4", "p4.jpg"));
            // The server is restarted so it reads the records just written.
            _app.StopServer();
            _app.StartServer();
        }

        /// <summary>
        /// Behind the licence: an approved device and the package's form definition, as an approved
        /// device holds them in its local store.
        /// </summary>
        private async Task<ImportObjectsViewModel> Setup()
        {
            WriteServerData();
            await _app.StoreApprovedDevice();
            var form = new FormDefinitionModel { Id = FormId, NameEn = "Hydrant", NameDe = "Hydrant" };
            form.Fields.Add(new FormFieldDefinitionModel { Id = PhotoFieldId, FieldType = FormFieldType.Photo, DefaultOrder = "1" });
            await LocalStoreHandler.Instance.PutObject(form);
            return CrossViewModelLocator.Instance.ImportObjectsViewModel;
        }

        /// <summary>Back on the map, with the device as the start left it and no package stored.</summary>
        private async Task Leave()
        {
            // Each stored package is deleted through DataImportManager on the main thread, so its
            // records and media go too; DeleteAllObjects then clears whatever remains.
            foreach (var package in await LocalStoreHandler.Instance.GetAllObjects<ImportPackageModel>())
                await _app.OnMain(() => DataImportManager.Instance.DeletePackage(package));
            await LocalStoreHandler.Instance.DeleteAllObjects<ImportPackageModel>();
            // A JSON round trip hands ImportServerVersion a separate copy of the fixture's start
            // device rather than the fixture's own object.
            await _app.OnMain(() => UserManager.Instance.ImportServerVersion(JsonSerializer.Deserialize<DeviceModel>(JsonSerializer.Serialize(_app.StartDevice))));
            await _app.GoTo("///MapPage", "MapPage");
        }

        private static T Service<T>() => IoCHelper.Instance.GetInstance<T>();

        private static string MediaFolder => Path.Combine(Service<IFileAccessService>().MediaDirectoryPath, FormId.ToString());

        /// <summary>
        /// Returns null while the package is not listed or Packages is still null, which lets
        /// callers poll for it.
        /// </summary>
        private static ImportObjectsViewModel.ImportPackageItemViewModel Item(ImportObjectsViewModel vm, ImportPackageModel package) =>
            vm.Packages?.SingleOrDefault(p => p.Package.Id == package.Id);

        /// <summary>Stores the package as the package check leaves a new one, and shows it on the import page.</summary>
        private async Task<ImportObjectsViewModel.ImportPackageItemViewModel> Listed(ImportObjectsViewModel vm, ImportPackageModel package)
        {
            // The static package is copied through JSON so that setting State never alters the
            // shared model.
            var stored = JsonSerializer.Deserialize<ImportPackageModel>(JsonSerializer.Serialize(package));
            stored.State = ImportPackageStatus.ToImport;
            await LocalStoreHandler.Instance.PutObject(stored);
            await _app.GoTo("//" + NavigationPages.ImportObjectsPage, "ImportObjectsPage");
            // LoadViewModel is called explicitly so the list reflects the package just stored.
            await _app.OnMain(() => vm.LoadViewModel());
            return Item(vm, package);
        }

        /// <summary>
        /// The action runs on the thread pool so this method can watch the alerts while the action
        /// waits for an answer. The wait ends when an alert with exactly this message appears or
        /// when the action faults. With no alert, awaiting the action rethrows its exception, or
        /// else Assert.NotNull fails. Otherwise the alert is answered and the action awaited to its
        /// end.
        /// </summary>
        private async Task<AlertArguments> Answer(Func<Task> act, string text, bool accept)
        {
            var alertsBefore = _app.Alerts.Count;
            var acting = Task.Run(act);
            AlertArguments alert = null;
            await _app.WaitUntil(() => acting.IsFaulted || (alert = _app.Alerts.Skip(alertsBefore).FirstOrDefault(a => a.Message == text)) != null);
            if (alert == null)
                await acting;
            Assert.NotNull(alert);
            alert.SetResult(accept);
            await acting;
            return alert;
        }

        [Fact]
        public async Task New_package_prompt_opens_the_import_page_whose_download_brings_records_and_media_in_two_parts_and_delete_removes_them()
        {
            var vm = await Setup();
            var progress = new List<(ImportPackageStatus? State, double? Progress)>();
            // The progress list is the recipient, so it can be unregistered in finally; only
            // TwoParts messages are kept, with their state and progress.
            Messenger.Default.Register<Message.ImportPackageMessage>(progress, "ImportPackageChanged", m =>
            {
                if (m.Package.Id == TwoParts.Id)
                    progress.Add((m.Package.State, m.ImportProgress));
            });
            try
            {
                // The package check after the metadata finds a new package and offers the import page.
                var serverList = new List<ImportPackageModel> { JsonSerializer.Deserialize<ImportPackageModel>(JsonSerializer.Serialize(TwoParts)) };
                // Accepting the new-version prompt is what opens the import page.
                await Answer(() => DataImportManager.Instance.CheckPackagesUpToDate(serverList), ResStrings.ImportPackage_NewVersion, true);
                Assert.True(await _app.WaitUntil(() => _app.CurrentPage?.GetType().Name == "ImportObjectsPage"));
                Assert.True(await _app.WaitUntil(() => Item(vm, TwoParts) != null));
                var item = Item(vm, TwoParts);
                Assert.Equal(ImportPackageStatus.ToImport, item.Package.State);
                Assert.True(item.IsDownloadVisible);
                Assert.False(item.IsUpToDate || item.IsDeleteVisible);

                // PartRequests records requests for the rest of this try block and is disposed
                // with it.
                using var parts = new PartRequests(PartRoute);
                await _app.OnMain(() => vm.StartImport(item.Package));

                // Collapses runs of equal states: Starting, Downloading, Downloading, Unziping
                // becomes Starting, Downloading, Unziping.
                var states = progress.Select(p => p.State).Where((s, i) => i == 0 || s != progress[i - 1].State).ToList();
                Assert.Equal(new ImportPackageStatus?[] { ImportPackageStatus.Starting, ImportPackageStatus.Downloading, ImportPackageStatus.Unziping, ImportPackageStatus.Imported }, states);
                // With two parts, progress goes from 0 to 0.5 after the first part and to 1 after
                // the second.
                Assert.Equal(new double?[] { 0, 0.5, 1 }, progress.Where(p => p.Progress != null).Select(p => p.Progress));
                Assert.Equal(new[] { 0, 1 }, parts.PartsOf(TwoParts.Id));
                Assert.True(item.IsUpToDate && item.IsDeleteVisible && !item.IsDownloadVisible);
                Assert.Equal(ImportPackageStatus.Imported, (await LocalStoreHandler.Instance.GetObject<ImportPackageModel>(TwoParts.Id)).State);

                // The records in the local store and the database, their media joined and unzipped.
                var summaries = await Service<ISelvedexObjectSummaryRepository>().GetByPackageId(TwoParts.Id);
                Assert.Equal(new[] { "H1", "H2" }, summaries.Select(s => s.Name).OrderBy(n => n));
                foreach (var summary in summaries)
                    Assert.NotNull(await LocalStoreHandler.Instance.GetObject<SelvedexObjectModel>(summary.Id));
                Assert.Equal(Photo, File.ReadAllBytes(Path.Combine(MediaFolder, PhotoFieldId.ToString(), "p1.jpg")));
                Assert.Equal(30_000_100, new FileInfo(Path.Combine(MediaFolder, PhotoFieldId.ToString(), "p2.jpg")).Length);
                // The downloaded zip, named by package id, must be gone once it has been unzipped.
                Assert.False(File.Exists(Path.Combine(Service<IFileAccessService>().MediaDirectoryPath, $"{TwoParts.Id}.zip")));

                // Delete asks first: cancelled, nothing goes; confirmed, records and media go and
                // the package can be imported again.
                await Answer(() => { vm.Delete(item.Package); return Task.CompletedTask; }, ResStrings.DeletePackageData_Msg, false);
                // A declined delete raises no event, so a fixed pause precedes the check that both
                // records remain.
                await Task.Delay(500);
                Assert.Equal(2, (await Service<ISelvedexObjectSummaryRepository>().GetByPackageId(TwoParts.Id)).Count);
                await Answer(() => { vm.Delete(item.Package); return Task.CompletedTask; }, ResStrings.DeletePackageData_Msg, true);
                // A confirmed delete sets the stored package back to ToImport, so it can be
                // imported again.
                Assert.True(await _app.WaitUntil(async () => (await LocalStoreHandler.Instance.GetObject<ImportPackageModel>(TwoParts.Id))?.State == ImportPackageStatus.ToImport));
                Assert.Empty(await Service<ISelvedexObjectSummaryRepository>().GetByPackageId(TwoParts.Id));
                foreach (var summary in summaries)
                    Assert.Null(await LocalStoreHandler.Instance.GetObject<SelvedexObjectModel>(summary.Id));
                Assert.False(Directory.Exists(MediaFolder));
                Assert.True(Item(vm, TwoParts).IsDownloadVisible);
            }
            finally
            {
                Messenger.Default.Unregister(progress);
                await Leave();
            }
        }

        [Fact]
        public async Task A_part_is_tried_four_times_then_the_download_phase_fails_and_retry_from_the_page_finishes_it()
        {
            var vm = await Setup();
            try
            {
                var item = await Listed(vm, OnePart);
                // A predicate true for every attempt makes each request for the part fail, so part
                // 0 is asked for four times.
                using (var parts = new PartRequests(PartRoute, (id, part, attempt) => true))
                {
                    await _app.OnMain(() => vm.StartImport(item.Package));
                    Assert.Equal(new[] { 0, 0, 0, 0 }, parts.PartsOf(OnePart.Id));
                }
                // The error state is kept both on the item and in the local store, and the
                // download button stays hidden.
                Assert.Equal(ImportPackageStatus.ErrorWhileImporting, item.Package.State);
                Assert.True(item.Package.IsInError);
                Assert.False(string.IsNullOrEmpty(item.Package.ErrorMessage));
                Assert.False(item.IsDownloadVisible);
                Assert.Equal(ImportPackageStatus.ErrorWhileImporting, (await LocalStoreHandler.Instance.GetObject<ImportPackageModel>(OnePart.Id)).State);

                // Retry: three failed attempts are retried, the fourth brings the part.
                using (var parts = new PartRequests(PartRoute, (id, part, attempt) => attempt <= 3))
                {
                    await _app.OnMain(() => vm.RetryImport(item.Package));
                    Assert.Equal(new[] { 0, 0, 0, 0 }, parts.PartsOf(OnePart.Id));
                }
                Assert.Equal(ImportPackageStatus.Imported, item.Package.State);
                // A successful retry clears the earlier error message.
                Assert.Null(item.Package.ErrorMessage);
                Assert.Equal(Photo, File.ReadAllBytes(Path.Combine(MediaFolder, PhotoFieldId.ToString(), "p3.jpg")));
            }
            finally
            {
                await Leave();
            }
        }

        [Fact]
        public async Task Each_failing_phase_leaves_its_own_error_state_and_a_package_left_processing_shows_as_stuck()
        {
            var vm = await Setup();
            try
            {
                // Starting: the server does not know the package.
                var unknown = await Listed(vm, Unknown);
                // Unknown was never written to the server's data folder, so the import fails at
                // its first phase.
                await _app.OnMain(() => vm.StartImport(unknown.Package));
                Assert.Equal(ImportPackageStatus.ErrorWhenStarting, unknown.Package.State);

                // Unzipping: the downloaded zip is no zip.
                var badZip = await Listed(vm, BadZip);
                await _app.OnMain(() => vm.StartImport(badZip.Package));
                Assert.Equal(ImportPackageStatus.ErrorWhileUnziping, badZip.Package.State);
                Assert.True(badZip.Package.IsInError && !badZip.IsDownloadVisible);

                // A package stored while downloading, with no import running, is found stuck when
                // the page lists it.
                var stuck = JsonSerializer.Deserialize<ImportPackageModel>(JsonSerializer.Serialize(OnePart));
                stuck.State = ImportPackageStatus.Downloading;
                await LocalStoreHandler.Instance.PutObject(stuck);
                await _app.OnMain(() => vm.LoadViewModel());
                Assert.True(await _app.WaitUntil(() => Item(vm, OnePart).Package.State == ImportPackageStatus.ErrorWhileImporting));
                Assert.Equal(ResStrings.ImportPackageStuck_Lbl, Item(vm, OnePart).Package.ErrorMessage);
            }
            finally
            {
                await Leave();
            }
        }

        [Fact]
        public async Task Package_check_marks_new_and_changed_packages_drops_those_no_longer_sent_and_prompts_only_on_change()
        {
            await Setup();
            try
            {
                // imported and dropped are stored locally as Imported at version 1; the server
                // list brings imported at version 2 and added as new, and leaves dropped out.
                Guid imported = Guid.NewGuid(), dropped = Guid.NewGuid(), added = Guid.NewGuid();
                foreach (var id in new[] { imported, dropped })
                    await LocalStoreHandler.Instance.PutObject(new ImportPackageModel { Id = id, FormId = Guid.NewGuid(), Name = "Local", Version = 1, State = ImportPackageStatus.Imported });
                // A local function, so each call gets fresh objects that the check cannot share
                // between runs.
                List<ImportPackageModel> ServerList() => new List<ImportPackageModel>
                {
                    new ImportPackageModel { Id = imported, FormId = Guid.NewGuid(), Name = "Changed", Version = 2 },
                    new ImportPackageModel { Id = added, FormId = Guid.NewGuid(), Name = "New", Version = 1 },
                };

                // The prompt is declined, yet the stored states must change anyway.
                await Answer(() => DataImportManager.Instance.CheckPackagesUpToDate(ServerList()), ResStrings.ImportPackage_NewVersion, false);
                var stored = await LocalStoreHandler.Instance.GetAllObjects<ImportPackageModel>();
                Assert.Equal(ImportPackageStatus.ImportedToUpdate, stored.Single(p => p.Id == imported).State);
                Assert.Equal(ImportPackageStatus.ToImport, stored.Single(p => p.Id == added).State);
                Assert.DoesNotContain(stored, p => p.Id == dropped);

                // The same list again changes nothing and asks nothing.
                var alertsBefore = _app.Alerts.Count;
                var check = DataImportManager.Instance.CheckPackagesUpToDate(ServerList());
                // WhenAny against a 5 s delay proves that the second check finishes on its own
                // without waiting on an alert.
                Assert.Same(check, await Task.WhenAny(check, Task.Delay(5000)));
                Assert.Equal(alertsBefore, _app.Alerts.Count);
                Assert.Equal(ImportPackageStatus.ImportedToUpdate, (await LocalStoreHandler.Instance.GetObject<ImportPackageModel>(imported)).State);
            }
            finally
            {
                await Leave();
            }
        }
    }
}
