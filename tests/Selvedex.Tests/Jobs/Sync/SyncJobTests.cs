/*
 * Runs the synchronisation jobs one by one against the fixture's server. Each test begins with
 * SyncSetup.Start and makes its data through SyncSetup. Where another device's change is needed,
 * it uses a second API client from SyncSetup.OtherDevice. It then calls the job's manager on the
 * main thread and polls the local store, the server's data directory or the fixture's output.
 * SignalR is disconnected where a test drives an import itself, and reconnected in finally. Each
 * server stop is also undone in finally. Several steps end on the register page because the server
 * does not approve the device; those steps run through SyncSetup.Declining or
 * SyncSetup.WaitDeclining.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using LanraVel.Client.Common;
using LanraVel.Client.Common.Domain;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Domain.Manager.Data;
using LanraVel.Client.Common.Domain.Manager.Files;
using LanraVel.Client.Common.Domain.Manager.FormDefinition;
using LanraVel.Client.Common.Services;
using LanraVel.Client.Common.Tools.Messages;
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Client.Droid.Listeners;
using LanraVel.Common.Model.Authentication;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.User;
using LanraVel.Common.Model.FormDefinition;
using LanraVel.Common.Model.Metadata;
using LanraVel.Common.Model.PushNotification;
using LanraVel.Common.Tools.Files;
using LanraVel.Common.WebApi;
using Selvedex.Tests.Support;
using SkiaSharp;
using WindowsAzure.Messaging.NotificationHubs;
using Xunit;

namespace Selvedex.Tests.Jobs.Sync
{
    /// <summary>
    /// The synchronisation jobs against the server stand-in, each started from
    /// behind the licence: the test's setup stores an approved device and the form, then calls the
    /// job's own entry.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class SyncJobTests
    {
        private readonly AppFixture _app;

        public SyncJobTests(AppFixture app) => _app = app;

        /// <summary>
        /// A minimal push message. Its Data is filled by the test that uses it.
        /// </summary>
        private sealed class Push : INotificationMessage
        {
            public string Title => "New assignment";
            public string Body => "A record was assigned to you";
            public IDictionary<string, string> Data { get; } = new Dictionary<string, string>();
        }

        /// <summary>
        /// Polls the record's summary until the condition holds, 20 s by default. The condition
        /// gets null while the record has no summary, so a condition that must see it missing has
        /// to handle null.
        /// </summary>
        private Task<bool> Summary(Guid id, Func<SelvedexObjectSummary, bool> condition, double seconds = 20) =>
            _app.WaitUntil(async () => condition(await FormDataManager.Instance.LoadObjectSummaryById(id)), seconds);

        [Fact]
        public async Task StartSync_runs_one_at_a_time_and_stops_at_the_servers_word_on_the_licence()
        {
            await SyncSetup.Start(_app);
            var unsent = await SyncSetup.NewRecord(_app, "Lime 3");
            // The private guard flag of ApplicationManager, read by reflection. GetValue throws if
            // the field is renamed.
            var guard = typeof(ApplicationManager).GetField("_isStartingSyncing", BindingFlags.Instance | BindingFlags.NonPublic);

            // In one main-thread call, the first StartSync is left running and a second is awaited
            // while it runs. The flag is read after the second returns. A value of false would
            // mean the skipped call cleared the running sync's guard.
            var heldWhileRunning = await SyncSetup.Declining(_app, _app.OnMain(async () =>
            {
                var first = ApplicationManager.Instance.StartSync();
                await ApplicationManager.Instance.StartSync();
                var held = (bool)guard.GetValue(ApplicationManager.Instance);
                await first;
                return held;
            }));

            Assert.True(heldWhileRunning, "a skipped second StartSync cleared the guard of the running one");
            // The metadata brought the server's record of this device, which no one approved: the
            // sync stops before sending anything and the register page shows.
            Assert.False(UserManager.Instance.IsAuthenticated);
            Assert.True(await _app.WaitUntil(() => _app.CurrentPage?.GetType().Name == "RegisterPage"));
            // The refused sync sent nothing: the server lacks the record and it is still marked
            // ToSync locally.
            Assert.Null(await SyncSetup.OnServer(_app, unsent.Id));
            Assert.True((await FormDataManager.Instance.LoadObjectSummaryById(unsent.Id)).ToSync);

            // From an approved device, the sync's last step queues every unsent record.
            await _app.StoreApprovedDevice();
            // A start message that comes while the sync service is still stopping is skipped, as on
            // a device (MainActivity.IsServiceRunning): the service of the sync above ends first.
            var activity = (LanraVel.Client.Droid.MainActivity)_app.Activity;
            // Waits until DataSyncService no longer runs, because a start message sent earlier
            // would be dropped.
            Assert.True(await _app.WaitUntil(() => !activity.IsServiceRunning(activity, typeof(LanraVel.Client.Droid.BackgroundServices.DataSyncService))));
            // The server is reachable again, as the app's connectivity check finds it (an earlier
            // test may have left the app's flag from a stop of the server).
            Assert.True(await _app.OnMain(async () => App.IsRemoteReachable = await ApplicationManager.Instance.CheckServerIsAlive()));
            // Queues every record still marked ToSync. The next line waits for the unsent one to
            // go.
            await _app.OnMain(() => FormDataManager.Instance.TryToSyncNotSubmitted());
            Assert.True(await Summary(unsent.Id, s => !s.ToSync), "the unsent record was not sent");
            Assert.NotNull(await SyncSetup.OnServer(_app, unsent.Id));
            await _app.GoTo("///MapPage", "MapPage");
        }

        [Fact]
        public async Task Form_definition_update_stores_changed_forms_and_icons_rebuilds_summaries_drops_unlisted_forms_and_reports_a_failure()
        {
            await SyncSetup.Start(_app);
            var record = await SyncSetup.NewRecord(_app, "Ash 7");
            // A form the server's metadata does not list. With a new id and version 3, the update
            // must delete it from the store.
            var retired = new FormDefinitionModel { NameEn = "Retired form", Version = 3 };
            await LocalStoreHandler.Instance.PutObject(retired);
            var changed = 0;
            // Counts FormDefinitionChanged messages. The registration is removed in the finally
            // block below.
            MessageHelper.FormDefinitionMessageHelper.RegisterFormDefinitionChanged(this, _ => changed++);

            try
            {
                // Writes version 2 of the test form on the server, with the icon file
                // "tree-v2.png".
                SyncSetup.WriteForm(_app, 2, "tree-v2.png");
                var metadata = await SyncSetup.Metadata();
                Assert.Equal(UpdateStatus.Updated, await _app.OnMain(() => FormDefinitionUpdater.Instance.CheckFormDefinitionUpToDate(metadata.FormMetadataList)));

                Assert.Equal(2, (await FormDefinitionCacheManager.Instance.GetById(SyncSetup.FormId)).Version);
                // The icon file must be in the parent folder of the photo field's media folder.
                Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(SyncSetup.MediaDir(SyncSetup.PhotoId)), "tree-v2.png")));
                // The record's summary was rebuilt and now carries the new icon name.
                Assert.Equal("tree-v2.png", (await FormDataManager.Instance.LoadObjectSummaryById(record.Id)).IconName);
                Assert.Null(await LocalStoreHandler.Instance.GetObject<FormDefinitionModel>(retired.Id));
                // The whole update sent one change message.
                Assert.Equal(1, changed);

                // The same metadata again finds everything in place.
                Assert.Equal(UpdateStatus.AlreadyUpToDate, await _app.OnMain(() => FormDefinitionUpdater.Instance.CheckFormDefinitionUpToDate(metadata.FormMetadataList)));
                Assert.Equal(1, changed);

                // A newer version that cannot be fetched leaves the stored one and says so.
                SyncSetup.WriteForm(_app, 3);
                metadata = await SyncSetup.Metadata();
                // The server is stopped after the metadata was read, so the metadata lists version
                // 3 but the form cannot be fetched.
                _app.StopServer();
                try
                {
                    Assert.Equal(UpdateStatus.UpdateFailed, await _app.OnMain(() => FormDefinitionUpdater.Instance.CheckFormDefinitionUpToDate(metadata.FormMetadataList)));
                }
                finally
                {
                    _app.StartServer();
                }
                // The failed update kept version 2 and sent no further message.
                Assert.Equal(2, (await FormDefinitionCacheManager.Instance.GetById(SyncSetup.FormId)).Version);
                Assert.Equal(1, changed);
            }
            finally
            {
                MessageHelper.Unregister(this);
            }
        }

        [Fact]
        public async Task Server_object_import_adds_changed_records_and_removes_those_deleted_on_the_server()
        {
            await SyncSetup.Start(_app);
            var other = SyncSetup.OtherDevice<IFormDataApi>(_app);
            // With SignalR off, the server's change messages cannot import the records. Only the
            // import calls below do.
            await _app.OnMain(() => SignalRManager.Instance.Disconnect());
            try
            {
                var gone = await other.UpdateObject(SyncSetup.ServerRecord("Elm 2"));
                // Imported first, so the record is on the device before the server deletes it.
                await _app.OnMain(() => DataImportManager.Instance.ImportObjects(new List<Guid> { gone.Id }));
                Assert.NotNull(await FormDataManager.Instance.LoadObjectSummaryById(gone.Id));
                // The server's timestamp before the change and the delete. Metadata(since) then
                // lists only the ids that changed after it.
                var since = (await SyncSetup.Metadata()).Timestamp;

                var fresh = await other.UpdateObject(SyncSetup.ServerRecord("Elm 1"));
                await other.DeleteObject(gone.Id);
                var metadata = await SyncSetup.Metadata(since);
                // Both the new record and the deleted one are listed as changed.
                Assert.Equal(new[] { fresh.Id, gone.Id }.OrderBy(i => i), metadata.RoleRelatedObjectIds.OrderBy(i => i));

                // This one call must add the new record, remove the deleted one, store the
                // metadata's timestamp as LastServerSyncDate, and store the user metadata.
                await _app.OnMain(() => DataImportManager.Instance.UpdateFormData(metadata));

                Assert.Equal("Elm 1", (await FormDataManager.Instance.LoadObjectSummaryById(fresh.Id))?.Name);
                Assert.Null(await FormDataManager.Instance.LoadObjectSummaryById(gone.Id));
                Assert.Equal(metadata.Timestamp, await LocalStoreHandler.Instance.GetObject<DateTimeOffset?>("LastServerSyncDate"));
                Assert.Contains(fresh.Id, (await LocalStoreHandler.Instance.GetObject<UserMetadata>("UserMetadata")).RoleRelatedObjectIds);
            }
            finally
            {
                await _app.OnMain(() => SignalRManager.Instance.Connect());
            }
        }

        [Fact]
        public async Task Server_object_import_asks_in_chunks_of_500_up_to_the_last_id()
        {
            await SyncSetup.Start(_app);
            var other = SyncSetup.OtherDevice<IFormDataApi>(_app);
            await _app.OnMain(() => SignalRManager.Instance.Disconnect());
            try
            {
                var first = await other.UpdateObject(SyncSetup.ServerRecord("Maple 1"));
                var last = await other.UpdateObject(SyncSetup.ServerRecord("Maple 1001"));
                // 1002 ids: a real record first, 1000 ids the server does not know, and a real
                // record last. In chunks of 500 these are asked as 500, 500 and 2, with the last
                // real id in the third chunk.
                var ids = new List<Guid> { first.Id };
                ids.AddRange(Enumerable.Range(0, 1000).Select(_ => Guid.NewGuid()));
                ids.Add(last.Id);

                await _app.OnMain(() => DataImportManager.Instance.ImportObjects(ids));

                // ImportObjects empties the list it is given.
                Assert.Empty(ids);
                Assert.NotNull(await FormDataManager.Instance.LoadObjectSummaryById(first.Id));
                // The unknown ids in between do not stop the import before the last chunk.
                Assert.NotNull(await FormDataManager.Instance.LoadObjectSummaryById(last.Id));
            }
            finally
            {
                await _app.OnMain(() => SignalRManager.Instance.Connect());
            }
        }

        [Fact]
        public async Task Record_upload_sends_the_parent_first_and_merges_the_server_version()
        {
            await SyncSetup.Start(_app);
            var parent = await SyncSetup.NewRecord(_app, "Oak 1");
            var child = await SyncSetup.NewRecord(_app, "Oak 1, north branch", parent);

            // Only the child is queued; its parent still has unsent changes.
            await _app.OnMain(() =>
            {
                // Only the child is queued. The parent still carries unsent changes.
                DataSyncTask.Instance.AddToQueue(child.Id);
                return Task.CompletedTask;
            });

            Assert.True(await Summary(child.Id, s => !s.ToSync), "the child was not sent");
            // The parent was sent too, though it was never queued.
            Assert.False((await FormDataManager.Instance.LoadObjectSummaryById(parent.Id)).ToSync);
            var parentOnServer = await SyncSetup.OnServer(_app, parent.Id);
            var childOnServer = await SyncSetup.OnServer(_app, child.Id);
            // The server's change date shows the parent arrived before the child.
            Assert.True(parentOnServer.ServerChangeDateOffset < childOnServer.ServerChangeDateOffset);
            Assert.Equal(parent.Id, childOnServer.ParentId);
            Assert.Equal("Oak 1, north branch", childOnServer.Fields.Single(f => f.FormFieldDefinitionId == SyncSetup.TitleId).ValueStr);
            var local = await LocalStoreHandler.Instance.GetObject<SelvedexObjectModel>(child.Id);
            // The local copy took the change date of the server's version.
            Assert.Equal(childOnServer.ServerChangeDateOffset, local.ServerChangeDateOffset);
        }

        [Fact]
        public async Task Record_upload_requeues_a_failing_record_three_times_and_waits_while_the_server_is_unreachable()
        {
            await SyncSetup.Start(_app);
            var record = await SyncSetup.NewRecord(_app, "Pine 5");
            // The log line that each failed attempt writes for this record.
            var failures = $"ProcessSync failed for selvedex id ObjectId: {record.Id}";

            // No connectivity check runs here, so App.IsRemoteReachable stays true and the queue
            // keeps trying.
            _app.StopServer();
            try
            {
                // The app still takes the server for reachable: each attempt fails, and the record
                // is tried four times in all, then dropped from the queue (it stays unsent).
                await _app.OnMain(() =>
                {
                    DataSyncTask.Instance.AddToQueue(record.Id);
                    return Task.CompletedTask;
                });
                // Four failure lines is one attempt plus three requeues. After these the record is
                // neither queued nor being processed.
                Assert.True(await _app.WaitUntil(() => _app.Output.Count(l => l.Contains(failures)) >= 4 && !DataSyncTask.Instance.IsQueuedOrProcessing(record.Id), 30));
                await Task.Delay(1000);
                // Waits another second so a fifth attempt would show.
                Assert.Equal(4, _app.Output.Count(l => l.Contains(failures)));

                // Once the check finds the server gone, the queue is not worked at all.
                await _app.OnMain(async () => { _ = ApplicationManager.Instance.CheckConnectivity(); await Task.Delay(10); return true; });
                Assert.True(await _app.WaitUntil(() => !App.IsRemoteReachable, 10));
                await _app.OnMain(() =>
                {
                    DataSyncTask.Instance.AddToQueue(record.Id);
                    return Task.CompletedTask;
                });
                await Task.Delay(1500);
                // The record stays queued and no new attempt is logged while the server counts as
                // unreachable.
                Assert.True(DataSyncTask.Instance.IsQueued(record.Id));
                Assert.Equal(4, _app.Output.Count(l => l.Contains(failures)));
            }
            finally
            {
                _app.StartServer();
            }

            // The next check finds the server; its sync brings the server's word on the device,
            // so the test approves it again before the queue is woken.
            Assert.True(await SyncSetup.WaitDeclining(_app, () => App.IsRemoteReachable && _app.CurrentPage?.GetType().Name == "RegisterPage", 20));
            // The device is approved again before the start message wakes the queue, or the sync
            // would stop at the licence once more.
            await _app.StoreApprovedDevice();
            await _app.OnMain(() =>
            {
                MessageHelper.ApplicationMessageHelper.SendStartDataSync();
                return Task.CompletedTask;
            });
            Assert.True(await Summary(record.Id, s => !s.ToSync), "the record was not sent once the server was back");
            Assert.NotNull(await SyncSetup.OnServer(_app, record.Id));
            await _app.GoTo("///MapPage", "MapPage");
        }

        [Fact]
        public async Task Media_upload_sends_the_photos_of_a_saved_record_and_drops_a_photo_whose_file_is_gone()
        {
            await SyncSetup.Start(_app);
            var record = await SyncSetup.NewRecord(_app, "Yew 2");
            var photo = SyncSetup.AddPhoto(record, "yew-2.jpg");
            // This photo value has no file on the device.
            var lost = SyncSetup.AddPhoto(record, "yew-2-lost.jpg", withFile: false);

            // Saving the record queues its photos for upload.
            await _app.OnMain(() => FormDataManager.Instance.Update(record));

            var uploaded = Path.Combine(_app.ServerDataDir, "store", "files", photo.Id.ToString(), "yew-2.jpg");
            Assert.True(await _app.WaitUntil(async () =>
                File.Exists(uploaded) && (await LocalStoreHandler.Instance.GetObject<List<UploadTask.UploadQueueItem>>("UploadQueue")).All(q => q.FormDataId != record.Id), 30));
            using (var image = SKBitmap.Decode(uploaded))
                Assert.Equal(64, image.Width);
            Assert.False(Directory.Exists(Path.Combine(_app.ServerDataDir, "store", "files", lost.Id.ToString())));
            // The photo without a file is not uploaded, and a "Local file not found" line names
            // it.
            Assert.Contains(_app.Output, l => l.Contains("Local file not found") && l.Contains("yew-2-lost.jpg"));
            Assert.True(await _app.WaitUntil(async () =>
            {
                var stored = await LocalStoreHandler.Instance.GetObject<SelvedexObjectModel>(record.Id);
                var values = stored.Fields.Single(f => f.FormFieldDefinitionId == SyncSetup.PhotoId).Values;
                // Only the uploaded photo is marked IsMediaUploaded in the stored record.
                return values.Single(v => v.Id == photo.Id).IsMediaUploaded && !values.Single(v => v.Id == lost.Id).IsMediaUploaded;
            }, 10));
        }

        [Fact]
        public async Task Media_download_writes_each_file_once_and_keeps_a_file_missing_on_the_server_queued()
        {
            await SyncSetup.Start(_app);
            // JPEG bytes of a 32 × 24 image. The downloaded file must equal them byte for byte.
            var jpeg = SyncSetup.Photo(32, 24, SKEncodedImageFormat.Jpeg);
            Guid present = Guid.NewGuid(), missing = Guid.NewGuid();
            // Two photo values, of which only the first has a file on the server.
            var serverRecord = SyncSetup.ServerRecord("Oak 9", (present, "oak-9.jpg"), (missing, "oak-9-lost.jpg"));
            await SyncSetup.OtherDevice<IFileApi>(_app).UploadFieldFile(new FileUpload { FileId = present, FormDataId = serverRecord.Id, FileName = "oak-9.jpg", Content = jpeg });
            await _app.OnMain(() => SignalRManager.Instance.Disconnect());
            try
            {
                await SyncSetup.OtherDevice<IFormDataApi>(_app).UpdateObject(serverRecord);

                // Queued while the server counts as unreachable, twice: the second adds nothing.
                App.IsRemoteReachable = false;
                try
                {
                    await _app.OnMain(() => DataImportManager.Instance.ImportObjects(new List<Guid> { serverRecord.Id }));
                    await _app.OnMain(async () =>
                    {
                        // The imported record is disposed once it is queued.
                        using var imported = await FormDataManager.Instance.GetSelvedexObject(serverRecord.Id);
                        await DownloadTask.Instance.AddToQueue(imported);
                    });
                    var queued = (await LocalStoreHandler.Instance.GetObject<List<DownloadTask.DownloadQueueItem>>("DownloadQueue")).Where(q => q.FormDataId == serverRecord.Id).ToList();
                    Assert.Single(queued);
                    // One queue item lists both photo values.
                    Assert.Equal(new[] { present, missing }.OrderBy(i => i), queued[0].FormDataFieldIds.OrderBy(i => i));
                }
                finally
                {
                    App.IsRemoteReachable = true;
                }

                // The queue is woken as the download service does (the service started for the
                // queueing above may still be stopping, and then ignores a new start).
                await _app.OnMain(() => DownloadTask.Instance.WakeUpProcessingTasks());
                var file = Path.Combine(SyncSetup.MediaDir(SyncSetup.PhotoId), "oak-9.jpg");
                // Waits until the file has the full length, then compares its bytes.
                Assert.True(await _app.WaitUntil(() => File.Exists(file) && new FileInfo(file).Length == jpeg.Length, 20));
                Assert.Equal(jpeg, File.ReadAllBytes(file));

                // The file the server misses (for less than 24 h) is kept for a later try.
                Assert.True(await _app.WaitUntil(async () =>
                    (await LocalStoreHandler.Instance.GetObject<List<DownloadTask.DownloadQueueItem>>("DownloadQueue"))
                        .Any(q => q.FormDataId == serverRecord.Id && q.FormDataFieldIds.SequenceEqual(new[] { missing })), 10));
                // The value the server has no file for gets no file on the device.
                Assert.False(File.Exists(Path.Combine(SyncSetup.MediaDir(SyncSetup.PhotoId), "oak-9-lost.jpg")));
            }
            finally
            {
                // Removed in finally so the kept item does not trigger downloads in later tests.
                await _app.OnMain(() => DownloadTask.Instance.RemoveObjectFromQueue(serverRecord.Id));
                await _app.OnMain(() => SignalRManager.Instance.Connect());
            }
        }

        [Fact]
        public async Task Metadata_check_imports_the_servers_device_record_forms_and_changed_records()
        {
            await SyncSetup.Start(_app);
            var since = (await SyncSetup.Metadata()).Timestamp;
            // Sets the last sync to now, so only what changes after this counts as changed.
            await LocalStoreHandler.Instance.PutObject<DateTimeOffset?>("LastServerSyncDate", since);
            // Version 4 of the form is on the server before the check.
            SyncSetup.WriteForm(_app, 4);
            var changed = await SyncSetup.OtherDevice<IFormDataApi>(_app).UpdateObject(SyncSetup.ServerRecord("Linden 11"));
            await _app.OnMain(() => SignalRManager.Instance.Disconnect());
            try
            {
                // The check with argument true runs under Declining, and its result must be true.
                Assert.True(await SyncSetup.Declining(_app, _app.OnMain(() => ApplicationManager.Instance.CheckUserMetadata(true))));
            }
            finally
            {
                await _app.OnMain(() => SignalRManager.Instance.Connect());
            }

            // The server's record of the device is imported (no one approved it: the licence holds),
            // and the form and the record that changed since the last sync are on the device.
            var serverDevice = (await SyncSetup.Metadata()).Device;
            Assert.False(UserManager.Instance.IsAuthenticated);
            Assert.Equal(serverDevice.Id, UserManager.Instance.MyDevice.Id);
            Assert.Equal(serverDevice.Status, UserManager.Instance.MyDevice.Status);
            Assert.Equal(4, (await FormDefinitionCacheManager.Instance.GetById(SyncSetup.FormId)).Version);
            Assert.Equal("Linden 11", (await FormDataManager.Instance.LoadObjectSummaryById(changed.Id))?.Name);
            // The check moved the last sync date forward.
            Assert.True(await LocalStoreHandler.Instance.GetObject<DateTimeOffset?>("LastServerSyncDate") > since);
        }

        [Fact]
        public async Task Server_requested_repair_uploads_files_the_server_lacks_and_the_backup_sends_the_databases()
        {
            await SyncSetup.Start(_app);
            // The server knows the device's files by the user it links the device to: the app's
            // own call links it (a request that waits for approval), the approved device holds
            // that user, and the token is taken again, as after a registration.
            Assert.True(await _app.OnMain(() => UserManager.Instance.SwitchUserDevice($"crew.{Guid.NewGuid():N}@example.org")));
            // The server's metadata gives the user id it linked to the device. This id is set on
            // the device and the user, saved, and the token is taken again.
            var userId = (await SyncSetup.Metadata()).Device.UserId;
            UserManager.Instance.MyDevice.UserId = UserManager.Instance.MyUser.Id = userId;
            await UserManager.Instance.SaveUserAndDevice();
            ApiService.RefreshToken();
            try
            {
                await Repair();
            }
            finally
            {
                // Unlinks the device even when Repair fails.
                await _app.OnMain(() => UserManager.Instance.DetachDevice());
            }
        }

        private async Task Repair()
        {
            var record = await SyncSetup.NewRecord(_app, "Beech 3");
            var photo = SyncSetup.AddPhoto(record, "beech-3.jpg");
            // Marked as uploaded, the photo is not sent with the record. The server lacks its file
            // until the repair.
            photo.IsMediaUploaded = true;
            await _app.OnMain(() => FormDataManager.Instance.Update(record));
            Assert.True(await Summary(record.Id, s => !s.ToSync), "the record was not sent");
            var file = Path.Combine(_app.ServerDataDir, "store", "files", photo.Id.ToString(), "beech-3.jpg");
            Assert.False(File.Exists(file));

            // Both flags are set on the device so the two checks below act.
            UserManager.Instance.MyDevice.UploadServerMissingFiles = true;
            UserManager.Instance.MyDevice.UploadBackup = true;
            await _app.OnMain(() => UploadTask.Instance.CheckServerMissingMediaFiles());
            await _app.OnMain(() => UploadTask.Instance.QueueBackupUpload());

            Assert.True(await _app.WaitUntil(() => File.Exists(file), 20), "the file the server lacked was not uploaded again");
            var backups = Path.Combine(_app.ServerDataDir, "store", "backups");
            var expected = new[] { "LanraVelDatabase.db3", "SelvedexObjects.json", "userblobs.db" };
            Assert.True(await _app.WaitUntil(() => Directory.Exists(backups) &&
                expected.All(name => Directory.GetDirectories(backups).Any(d => File.Exists(Path.Combine(d, name)))), 20), "the backup did not reach the server");
            var stored = await LocalStoreHandler.Instance.GetObject<DeviceModel>("MyDevice");
            // The stored device has both flags cleared after the work.
            Assert.False(stored.UploadServerMissingFiles || stored.UploadBackup);
        }

        [Fact]
        public async Task SignalR_DeviceRegistrationUpdated_starts_a_sync_that_brings_the_servers_record_of_the_device()
        {
            await SyncSetup.Start(_app);
            await _app.GoTo("///MapPage", "MapPage");
            await _app.OnMain(() => SignalRManager.Instance.Connect());
            var mail = $"crew.{Guid.NewGuid():N}@example.org";
            // The app's own call links this device to the mail on the server, as a request that
            // waits for approval.
            Assert.True(await _app.OnMain(() => UserManager.Instance.SwitchUserDevice(mail)));
            try
            {
                // A second device registers with the same mail: the server tells this one.
                await SyncSetup.OtherDevice<IAuthenticationApi>(_app).RegisterOrUpdate(new RegistrationRequest
                {
                    Name = "Wetland crew",
                    Mail = mail,
                    DeviceInfo = new DeviceInfo { DeviceUid = "second-field-device" },
                });

                Assert.True(await SyncSetup.WaitDeclining(_app, () => UserManager.Instance.MyUser?.Mail == mail && _app.CurrentPage?.GetType().Name == "RegisterPage", 15),
                    "DeviceRegistrationUpdated did not start a sync");
                // The sync brought the server's id for the device and kept the licence shut.
                Assert.NotEqual(Guid.Empty, UserManager.Instance.MyDevice.Id);
                Assert.False(UserManager.Instance.IsAuthenticated);
            }
            finally
            {
                await _app.OnMain(() => UserManager.Instance.DetachDevice());
                await _app.GoTo("///MapPage", "MapPage");
            }
        }

        [Fact]
        public async Task SignalR_messages_from_the_server_import_and_delete_records_and_updates_wait_for_the_licence()
        {
            await SyncSetup.Start(_app);
            await _app.OnMain(() => SignalRManager.Instance.Connect());
            var other = SyncSetup.OtherDevice<IFormDataApi>(_app);

            var record = await other.UpdateObject(SyncSetup.ServerRecord("Birch 4"));
            // The server's FormDataUpdated message alone imports the record; the test makes no
            // import call.
            Assert.True(await Summary(record.Id, s => s?.Name == "Birch 4", 15), "FormDataUpdated did not import the record");

            await other.DeleteObject(record.Id);
            Assert.True(await Summary(record.Id, s => s == null, 15), "FormDataDeleted did not remove the record");

            // The server's word on the device (not approved) is imported: updates are ignored.
            await _app.OnMain(async () => await UserManager.Instance.ImportServerVersion((await SyncSetup.Metadata()).Device));
            Assert.False(UserManager.Instance.IsAuthenticated);
            var unseen = await other.UpdateObject(SyncSetup.ServerRecord("Birch 5"));
            // Waits 2 s for a message that must not lead to an import.
            await Task.Delay(2000);
            Assert.Null(await FormDataManager.Instance.LoadObjectSummaryById(unseen.Id));
        }

        [Fact]
        public async Task A_push_naming_a_record_opens_its_page()
        {
            await SyncSetup.Start(_app);
            var record = await SyncSetup.NewRecord(_app, "Chestnut 8");
            var push = new Push();
            // The push names the form and the record under the property names of
            // NewObjectAssignment.
            push.Data[nameof(NewObjectAssignment.FormId)] = SyncSetup.FormId.ToString();
            push.Data[nameof(NewObjectAssignment.ObjectId)] = record.Id.ToString();

            // The Android listener is called directly with the fixture's activity, as a received
            // push would call it.
            new NotificationListener_Droid().OnPushNotificationReceived(_app.Activity, push);

            Assert.True(await SyncSetup.WaitDeclining(_app, () => (_app.CurrentPage?.BindingContext as FormViewModel)?.Source?.Id == record.Id, 30), "the pushed record is not shown");
            await _app.GoTo("///MapPage", "MapPage");
        }
    }
}
