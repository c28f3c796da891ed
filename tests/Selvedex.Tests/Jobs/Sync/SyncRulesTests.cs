/*
 * Drives the running app against a local server through AppFixture, with each test first calling
 * SyncSetup.Start. Calls into app singletons run on the main thread through OnMain. Results are
 * read from log lines in Output, from alerts, from the local store and from the server. The
 * finally blocks put back what the tests change, such as SignalR, the server, reachability, the
 * queue and the update file, so the shared collection is left as it was found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using LanraVel.Client.Common;
using LanraVel.Client.Common.Domain;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Domain.Manager.Data;
using LanraVel.Client.Common.Domain.Manager.Files;
using LanraVel.Client.Common.Domain.Manager.FormDefinition;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Services;
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.Metadata;
using LanraVel.Common.Tools.Files;
using LanraVel.Common.WebApi;
using Refit;
using Selvedex.Tests.Support;
using SkiaSharp;
using Xunit;

namespace Selvedex.Tests.Jobs.Sync
{
    /// <summary>
    /// Rules the sync jobs rest on that the job tests leave aside: the media download's retry
    /// after a failure, a form without a report configured, and the update the server asks
    /// for in the metadata, and a change of the user's rights.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class SyncRulesTests
    {
        /// <summary>
        /// Shared by the whole AppCollection, so anything a test changes here must be restored
        /// before the test ends.
        /// </summary>
        private readonly AppFixture _app;

        public SyncRulesTests(AppFixture app) => _app = app;

        [Fact]
        public async Task Media_download_that_fails_stays_queued_once_and_waits_for_its_backoff()
        {
            await SyncSetup.Start(_app);
            var fileId = Guid.NewGuid();
            // A server record with one photo field pointing at fileId. The file itself is uploaded
            // from a second device, so the record refers to a file the server holds.
            var serverRecord = SyncSetup.ServerRecord("Oak 12", (fileId, "oak-12.jpg"));
            await SyncSetup.OtherDevice<IFileApi>(_app).UploadFieldFile(new FileUpload { FileId = fileId, FormDataId = serverRecord.Id, FileName = "oak-12.jpg", Content = SyncSetup.Photo(16, 12, SKEncodedImageFormat.Jpeg) });
            // With SignalR off, only the test's own calls start imports and downloads.
            await _app.OnMain(() => SignalRManager.Instance.Disconnect());
            // Log line for one failed attempt on this record; counting these lines tells how often
            // the download ran.
            var failures = $"Download failed for selvedex id {serverRecord.Id}";
            try
            {
                await SyncSetup.OtherDevice<IFormDataApi>(_app).UpdateObject(serverRecord);
                // Queued while the server counts as unreachable; the server then goes away while
                // the app takes it for reachable again: the download fails.
                App.IsRemoteReachable = false;
                try
                {
                    await _app.OnMain(() => DataImportManager.Instance.ImportObjects(new List<Guid> { serverRecord.Id }));
                    _app.StopServer();
                    App.IsRemoteReachable = true;
                    // Waking the tasks runs the queued download against the stopped server; up to
                    // 20 s is allowed for the failure line.
                    await _app.OnMain(() => DownloadTask.Instance.WakeUpProcessingTasks());
                    Assert.True(await _app.WaitUntil(() => _app.Output.Any(l => l.Contains(failures)), 20), "the download did not fail");
                }
                finally
                {
                    // Restarted in finally so a failed assert does not leave the following tests
                    // without a server.
                    _app.StartServer();
                    App.IsRemoteReachable = true;
                }

                // Put back once, it waits for its backoff (counted from its queue date) and is not tried again at once.
                await Task.Delay(2000);
                // Still exactly one failure line after 2 s; an immediate retry would have added a
                // second.
                Assert.Equal(1, _app.Output.Count(l => l.Contains(failures)));
                Assert.False(File.Exists(Path.Combine(SyncSetup.MediaDir(SyncSetup.PhotoId), "oak-12.jpg")));
                // The queue is persisted under "DownloadQueue". A single entry for this record,
                // listing only the photo's file id, shows the item was put back once and not
                // duplicated.
                var stored = (await LocalStoreHandler.Instance.GetObject<List<DownloadTask.DownloadQueueItem>>("DownloadQueue")).Where(q => q.FormDataId == serverRecord.Id).ToList();
                Assert.Single(stored);
                Assert.Equal(new[] { fileId }, stored[0].FormDataFieldIds);
            }
            finally
            {
                // Removing the entry keeps its later retry out of the other tests.
                await _app.OnMain(() => DownloadTask.Instance.RemoveObjectFromQueue(serverRecord.Id));
                await _app.OnMain(() => SignalRManager.Instance.Connect());
            }
        }

        [Fact]
        public async Task A_form_without_a_report_configured_offers_no_report_in_the_radial_menu()
        {
            await SyncSetup.Start(_app);
            // ReportConfig is cleared and the form is written back into the server's forms folder,
            // using the app's serializer options, so the server hands out a form with no report.
            var form = SyncSetup.WriteForm(_app, 6);
            form.ReportConfig.Clear();
            File.WriteAllText(Path.Combine(_app.ServerDataDir, "forms", SyncSetup.FormId + ".json"), JsonSerializer.Serialize(form, SystemTextJsonContentSerializer.GetDefaultJsonSerializerOptions()));
            var metadata = await SyncSetup.Metadata();
            // Updated shows the app took the changed definition before the record is created.
            Assert.Equal(UpdateStatus.Updated, await _app.OnMain(() => FormDefinitionUpdater.Instance.CheckFormDefinitionUpToDate(metadata.FormMetadataList)));
            var record = await SyncSetup.NewRecord(_app, "Alder 4");

            await _app.OnMain(() => NavigationManager.NavigateToFormPage(record.Id));
            FormViewModel viewModel = null;
            // Waits until the shown page's FormViewModel holds this record; the assignment inside
            // the lambda keeps that model for the checks below.
            Assert.True(await _app.WaitUntil(() => (viewModel = _app.CurrentPage?.BindingContext as FormViewModel)?.Source?.Id == record.Id), "the record page is not shown");
            // The sync command marks the radial menu as filled; only after that does the absence
            // of the report command count.
            Assert.True(await _app.WaitUntil(() => viewModel.RadialMenuCommands.Contains(viewModel.SyncObservationCommand)), "the radial menu was not filled");
            Assert.DoesNotContain(viewModel.SendReportCommand, viewModel.RadialMenuCommands);
            // Returns to the map so the next test starts from the same page.
            await _app.GoTo("///MapPage", "MapPage");
        }

        [Fact]
        public async Task Metadata_asking_for_an_update_opens_the_store_and_imports_nothing_and_a_suggested_one_can_be_put_off()
        {
            await SyncSetup.Start(_app);
            // The server's metadata answer takes its update flags from this file; it is deleted in
            // finally so later tests get no update request.
            var update = Path.Combine(_app.ServerDataDir, "update.json");
            // Counts the log lines of store launches; comparing counts before and after tells
            // whether the store was opened.
            int Opened() => _app.Output.Count(l => l.StartsWith("Launcher: open "));
            try
            {
                // Forced: one button only, then the store; the server's device record (not approved) is not imported.
                File.WriteAllText(update, JsonSerializer.Serialize(new MobileMetadataResponse { ForceUpdate = true }, SystemTextJsonContentSerializer.GetDefaultJsonSerializerOptions()));
                // Both counts are taken before the check, so only what follows is measured.
                var (shown, opened) = (_app.Alerts.Count, Opened());
                var check = _app.OnMain(() => ApplicationManager.Instance.CheckUserMetadata());
                var alert = await _app.WaitForAlert(shown, ResStrings.AppUpdateRequired_Msg);
                // A null Accept text means the alert has a single button.
                Assert.Null(alert.Accept);
                alert.SetResult(false);
                // Once the alert is answered, the check completes with false.
                Assert.False(await check);
                Assert.Equal(opened + 1, Opened());
                // The forced update leaves the user signed in.
                Assert.True(UserManager.Instance.IsAuthenticated);

                // Forced, from a sync: the unsent record stays on the device.
                var unsent = await SyncSetup.NewRecord(_app, "Elm 4");
                shown = _app.Alerts.Count;
                // Not awaited yet, so the alert can be answered while the sync waits on it.
                var sync = _app.OnMain(() => ApplicationManager.Instance.StartSync());
                (await _app.WaitForAlert(shown, ResStrings.AppUpdateRequired_Msg)).SetResult(false);
                await sync;
                // WaitUntil must run out its 5 s: the record never reaches the server.
                Assert.False(await _app.WaitUntil(async () => await SyncSetup.OnServer(_app, unsent.Id) != null, 5), "a sync ran with an update required");

                // Suggested and put off: no store, nothing imported.
                File.WriteAllText(update, JsonSerializer.Serialize(new MobileMetadataResponse { SuggestUpdate = true }, SystemTextJsonContentSerializer.GetDefaultJsonSerializerOptions()));
                (shown, opened) = (_app.Alerts.Count, Opened());
                check = _app.OnMain(() => ApplicationManager.Instance.CheckUserMetadata());
                alert = await _app.WaitForAlert(shown, ResStrings.AppUpdateRequired_Msg);
                // Unlike the forced case, the suggested one offers Later as its cancel button.
                Assert.Equal(ResStrings.Later_Btn, alert.Cancel);
                alert.SetResult(false);
                Assert.False(await check);
                Assert.Equal(opened, Opened());
                Assert.True(UserManager.Instance.IsAuthenticated);
            }
            finally
            {
                File.Delete(update);
            }
        }

        [Fact]
        public async Task Rights_change_removes_records_no_longer_granted_and_keeps_those_with_unsent_changes()
        {
            await SyncSetup.Start(_app);
            var other = SyncSetup.OtherDevice<IFormDataApi>(_app);
            // With SignalR off, only the two UpdateFormData calls bring server changes into the
            // app.
            await _app.OnMain(() => SignalRManager.Instance.Disconnect());
            try
            {
                // Taken before the records exist, so metadata since this timestamp lists both of
                // them.
                var since = (await SyncSetup.Metadata()).Timestamp;
                var revoked = await other.UpdateObject(SyncSetup.ServerRecord("Poplar 1"));
                var edited = await other.UpdateObject(SyncSetup.ServerRecord("Poplar 2"));
                var granted = await SyncSetup.Metadata(since);
                await _app.OnMain(() => DataImportManager.Instance.UpdateFormData(granted));
                // The record was imported, so its absence later comes from the rights change.
                Assert.NotNull(await FormDataManager.Instance.LoadObjectSummaryById(revoked.Id));
                await _app.OnMain(async () =>
                {
                    // Changing the title and saving locally gives the record unsent changes; using
                    // disposes it afterwards.
                    using var record = await FormDataManager.Instance.GetSelvedexObject(edited.Id);
                    record.GetStandardFieldByDefId(SyncSetup.TitleId).ValueStr = "Poplar 2, leaning";
                    await FormDataManager.Instance.UpdateLocal(record);
                });

                // The server's next answer lists neither record; the stand-in keeps no rights,
                // so the test marks the answer as a change of the user's rights.
                var changed = await SyncSetup.Metadata(granted.Timestamp);
                changed.UserRightsChanged = true;
                await _app.OnMain(() => DataImportManager.Instance.UpdateFormData(changed));

                // The untouched record is gone from both the summaries and the store.
                Assert.Null(await FormDataManager.Instance.LoadObjectSummaryById(revoked.Id));
                Assert.Null(await LocalStoreHandler.Instance.GetObject<SelvedexObjectModel>(revoked.Id));
                // The edited record is kept and is still marked to sync.
                Assert.True((await FormDataManager.Instance.LoadObjectSummaryById(edited.Id)).ToSync);
                // Neither id stays among the remembered role-related ids, not even the kept one.
                var remembered = (await LocalStoreHandler.Instance.GetObject<UserMetadata>("UserMetadata")).RoleRelatedObjectIds;
                Assert.DoesNotContain(revoked.Id, remembered);
                Assert.DoesNotContain(edited.Id, remembered);
            }
            finally
            {
                await _app.OnMain(() => SignalRManager.Instance.Connect());
            }
        }
    }
}
