/*
 * Downloads the media files of form data objects (selvedex objects) from the server into the
 * device media directory, using a queue that is saved to the local store under the "DownloadQueue"
 * key so it outlives a restart. AddToQueue turns an object's file values and history file values
 * into a DownloadQueueItem, appends it to the persistent list and the blocking processing queue,
 * then signals that a download can start. WakeUpProcessingTasks fills up to five worker slots with
 * ProcessDownload loops. Each loop takes an item and calls DownloadItem to skip files already on
 * disk, fetch the rest, write them and mark values uploaded, then requeues what remains with a
 * growing delay. StopAndLock empties both queues and ends workers until Unlock, while
 * WaitTasksCompletion waits for workers, saves the list and refreshes the download badge counter.
 */
using Newtonsoft.Json;
using LanraVel.Client.Common.Domain.Manager.Data;
using LanraVel.Client.Common.Models.Common;
using LanraVel.Client.Common.Services;
using LanraVel.Client.Common.Services.Interfaces;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Client.Common.Tools.Messages;
using LanraVel.Client.Common.Views.Form.Coordinator;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Framework.Model;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.FormData.History;
using LanraVel.Common.Model.Media;
using LanraVel.Common.Tools;
using LanraVel.Common.WebApi;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Unit.Common.Tools;
using Xamarin.Forms;

namespace LanraVel.Client.Common.Domain.Manager.Files
{
    /// <summary>
    /// Singleton whose two queues are shared by all worker tasks: the list is guarded with lock on
    /// the field, the processing queue relies on BlockingCollection's own thread safety.
    /// </summary>
    public class DownloadTask : SingletonBase<DownloadTask>, ISingletonManageable
    {
        /// <summary>
        /// One unit of work: the file value ids and history file entries of a single form data
        /// object that still need fetching; workers shrink both lists as files arrive, and the item
        /// leaves the queues once both are empty or its retries run out.
        /// </summary>
        public class DownloadQueueItem
        {
            public Guid Id { get; set; } = Guid.NewGuid();
            public Guid FormDataId { get; set; }
            public List<Guid> FormDataFieldIds { get; set; } = new List<Guid>();
            public List<DownloadHistoryMediaItem> HistoryMediaItems { get; set; } = new List<DownloadHistoryMediaItem>();
            /// <summary>
            /// Set once when the item is created and never reset on requeue, so AllowRetry measures
            /// every retry delay from the first enqueue, not from the last failure.
            /// </summary>
            public DateTimeOffset QueueDate { get; } = DateTimeOffset.Now;

            /// <summary>
            /// Not serialized with the stored queue, so items reloaded by Init start again with no
            /// retries counted and are tried at once.
            /// </summary>
            [JsonIgnore]
            public int RetryCounter { get; set; } = 0;

            public override string ToString() => $"FormDataId: {FormDataId} / DataFieldIds: {String.Join(",", FormDataFieldIds)} / QueueDate: {QueueDate}";

            /// <summary>
            /// The first attempt is always allowed; after that the wait grows fivefold per retry:
            /// 5000 s (about 83 min) after QueueDate for retry 1, 25000 s for retry 2, 125000 s for
            /// retry 3.
            /// </summary>
            internal bool AllowRetry()
            {
                if (RetryCounter == 0)
                {
                    return true;
                }
                return (QueueDate.AddSeconds(5000 * Math.Pow(5, RetryCounter-1)) < DateTimeOffset.Now);
            }

            /// <summary>
            /// Counts both lists; UpdateBadgeCounter sums this over the persistent list, and Init
            /// skips items where it is zero.
            /// </summary>
            public int ItemsCount => FormDataFieldIds.Count + HistoryMediaItems.Count;

            public bool IsEmpty() => !FormDataFieldIds.Any() && !HistoryMediaItems.Any();
        }

        /// <summary>
        /// Minutes without a heartbeat after which WaitTasksCompletion stops waiting for workers.
        /// </summary>
        private static int _downloadItemTimeout = 10;

        /// <summary>
        /// Resolved from the IoC container when the singleton is built; gives the media root
        /// directory and creates the output file streams.
        /// </summary>
        private readonly IFileAccessService _fileAccessService = IoCHelper.Instance.GetInstance<IFileAccessService>();

        /// <summary>
        /// Worker slots; WakeUpProcessingTasks indexes this array from 0 to RunningTasksCount - 1,
        /// so its length must not be smaller than that constant.
        /// </summary>
        private readonly Task?[] _runningTasks = new Task?[5];
        private const int RunningTasksCount = 5;
        /// <summary>
        /// Refreshed by WakeUpProcessingTasks and by each item a worker takes; WaitTasksCompletion
        /// treats workers as stalled once it is older than the timeout.
        /// </summary>
        private static DateTime _lastHeartbeat;

        // Persistent queue contains formDataFieldIds that must be stored on device storage in case of application crash or average abort
        private List<DownloadQueueItem> _persistentQueue = new List<DownloadQueueItem>();

        // Processing queue contains downloading data that will be removed from persistent queue on Download process completion
        private readonly BlockingCollection<DownloadQueueItem> _processingQueue = new BlockingCollection<DownloadQueueItem>();

        /// <summary>
        /// Set at the end of Init; AddToQueue, WakeUpProcessingTasks and RemoveObjectFromQueue call
        /// Init first while it is false.
        /// </summary>
        private bool _isInitialized = false;
        /// <summary>
        /// Set by StopAndLock and cleared only by Unlock; workers check it after taking each item.
        /// </summary>
        private bool _lock = false;

        /// <summary>
        /// Loads the stored queue and feeds it into the processing queue; when the store holds no
        /// list, the current in-memory list is kept.
        /// </summary>
        public async Task Init()
        {
            var queueList = await LocalStoreHandler.Instance.GetObject<List<DownloadQueueItem>>("DownloadQueue");

            lock (_persistentQueue)
            {
                if (queueList != null)
                {
                    _persistentQueue = queueList;
                }

                // Each stored item drops field ids that an earlier item already put into the
                // processing queue, so a file shared by two stored items is fetched once; items
                // left empty stay in the list but are not processed. History entries are not
                // filtered here.
                _persistentQueue.ForEach(storeItem =>
                {
                    storeItem.FormDataFieldIds.RemoveAll(dataFieldId => _processingQueue.Any(q => q.FormDataFieldIds.Contains(dataFieldId)));

                    if (storeItem.ItemsCount == 0)
                    {
                        return;
                    }

                    _processingQueue.Add(storeItem);
                });
            }

            // Publishes the count of the loaded list before the initialized flag is set.
            UpdateBadgeCounter();

            _isInitialized = true;
        }

        /// <summary>
        /// Builds a queue item from an object's current file values and history file values; a null
        /// object, or one with nothing new to fetch, is ignored.
        /// </summary>
        public async Task AddToQueue(SelvedexObjectModel? objectModel)
        {
            if (objectModel == null)
            {
                return;
            }

            var queueItem = new DownloadQueueItem
            {
                FormDataId = objectModel.Id,
            };

            // add non already downloaded field in processing queues to avoid download duplication
            foreach (var field in objectModel.GetFieldsHavingFiles())
            {
                foreach (var file in field.Values)
                {
                    // The private overload repeats this check after Init, because Init can refill
                    // the processing queue from storage after this test has run.
                    if (!_processingQueue.Any(q => q.FormDataFieldIds.Contains(file.Id)))
                    {
                        queueItem.FormDataFieldIds.Add(file.Id);
                    }
                }
            }

            // History values are added without a duplicate check; the private overload filters
            // them.
            foreach (var histoField in objectModel.GetFilesHistoFields())
            {
                foreach (var val in histoField.Values)
                {
                    queueItem.HistoryMediaItems.Add(new DownloadHistoryMediaItem
                    {
                        FormDataId = objectModel.Id,
                        FormFieldDefinitionId = histoField.FieldDefinitionId,
                        HistoryFieldId = val.Id,
                        Filename = val.ValueStr
                    });
                }
            }

            if (queueItem.IsEmpty())
            {
                return;
            }

            await AddToQueue(queueItem);
        }

        /// <summary>
        /// Shared by new items and by retries from TryToRequeue.
        /// </summary>
        private async Task AddToQueue(DownloadQueueItem queueItem)
        {
            if (!_isInitialized)
            {
                await Init();
            }

            // cleanup queue items
            queueItem.FormDataFieldIds.RemoveAll(dataFieldId => _processingQueue.Any(q => q.FormDataFieldIds.Contains(dataFieldId)));
            // History entries are matched with List.Contains, so by DownloadHistoryMediaItem's
            // Equals.
            queueItem.HistoryMediaItems.RemoveAll(dataFieldHistId => _processingQueue.Any(q => q.HistoryMediaItems.Contains(dataFieldHistId)));

            // Returns before touching either queue when everything is already queued; for a retry
            // this drops the item.
            if (queueItem.IsEmpty())
            {
                return;
            }

            // The item enters the persistent list before the store write so the saved snapshot
            // includes it, and enters the processing queue only after it is persisted.
            lock (_persistentQueue)
            {
                _persistentQueue.Add(queueItem as DownloadQueueItem);
            }

            // put queue in local device store
            await LocalStoreHandler.Instance.PutObject("DownloadQueue", _persistentQueue.ToList());

            _processingQueue.Add(queueItem);

            // Workers are started by WakeUpProcessingTasks, not here; this only notifies
            // subscribers.
            MessageHelper.ApplicationMessageHelper.SendStartDownload();
        }

        /// <summary>
        /// Restarts only the slots whose task is missing or finished; running ones are left alone,
        /// so at most RunningTasksCount loops run at once.
        /// </summary>
        public async Task WakeUpProcessingTasks()
        {
            if (!_isInitialized)
            {
                await Init();
            }

            // Refreshing the heartbeat here gives WaitTasksCompletion a full timeout window even
            // before any item is taken.
            _lastHeartbeat = DateTime.Now;

            for (int i = 0; i < RunningTasksCount; i++)
            {
                int taskId = i;
                var task = _runningTasks[i];

                if (task == null || task.IsProcessingDone())
                {
                    _runningTasks[i] = ProcessDownload(taskId);
                }
            }
        }

        /// <summary>
        /// Worker loop: TryTake does not wait here, so the loop ends as soon as the processing
        /// queue is empty or the remote becomes unreachable.
        /// </summary>
        private async Task ProcessDownload(int taskId)
        {
            while (App.IsRemoteReachable && _processingQueue.TryTake(out var downloadItem))
            {
                // While StopAndLock is in effect the worker ends, as the sync and upload workers do.
                if (_lock)
                {
                    // The item just taken is not put back; StopAndLock has already emptied both
                    // queues.
                    return;
                }

                _lastHeartbeat = DateTime.Now;
                try
                {
                    // An item whose retry time has not come is put back at the end after a
                    // one-second pause, so the worker cycles slowly through waiting items instead
                    // of holding one.
                    if (downloadItem.RetryCounter > 0 && !downloadItem.AllowRetry())
                    {
                        await Task.Delay(1000); // prevent CPU overload
                        _processingQueue.Add(downloadItem); // put back to wait for retry at correct timing
                        continue;
                    }

                    // DownloadItem itself removes field ids found on disk and history entries
                    // already present; the returned metadata decides what else leaves the item.
                    var downloadResults = await DownloadItem(downloadItem);

                    foreach (var downloadResult in downloadResults)
                    {
                        // A field id leaves the item when the server sent the file, or when it has
                        // been missing server side for over 48 hours; e.g. missing since 30 hours
                        // ago it stays for a retry, missing since 50 hours ago it is dropped.
                        if (downloadResult.FormDataFieldId != null)
                        {
                            if (!downloadResult.IsMissingServerSide)
                                downloadItem.FormDataFieldIds.Remove(downloadResult.FormDataFieldId.Value);
                            if (downloadResult.IsMissingServerSide && downloadResult.IsMissingSince.Value.AddHours(48.0) < DateTimeOffset.Now)
                            {
                                downloadItem.FormDataFieldIds.Remove(downloadResult.FormDataFieldId.Value);
                            }
                        }

                        // Same rule for history entries, matched by history field id.
                        if (downloadResult.FormDataFieldHistId != null)
                        {
                            if (!downloadResult.IsMissingServerSide)
                                downloadItem.HistoryMediaItems.RemoveAll(h => h.HistoryFieldId == downloadResult.FormDataFieldHistId);
                            if (downloadResult.IsMissingServerSide && downloadResult.IsMissingSince.Value.AddHours(48.0) < DateTimeOffset.Now)
                            {
                                downloadItem.HistoryMediaItems.RemoveAll(h => h.HistoryFieldId == downloadResult.FormDataFieldHistId);
                            }
                        }
                    }

                    // remove processed item from persistent queue
                    lock (_persistentQueue)
                    {
                        // sometimes queue is empty because error raised due to remote reaching lost (javascript error => failed to fetch : DownloadTask error)
                        // in this case, prevent unexpected exception
                        if (_persistentQueue.Count == 0) // async can happen here
                        {
                            // break ends this worker entirely, not just this item, and skips the
                            // requeue; the finally block still runs.
                            break;
                        }

                        // Removed even when files remain, since TryToRequeue adds it back as a
                        // retry. The device store is not rewritten here; it catches up on the next
                        // save by AddToQueue, RemoveObjectFromQueue or WaitTasksCompletion.
                        _persistentQueue.Remove(downloadItem);
                    }

                    // put back to queue if still not processed
                    if (!downloadItem.IsEmpty())
                    {
                        await TryToRequeue(downloadItem);
                    }
                }
                catch (Exception e)
                {
                    // Built before the requeue, so it lists the field ids still pending at the
                    // failure.
                    var ex = new Exception($"Download failed for selvedex id {downloadItem.FormDataId} / data field ids {string.Join(",", downloadItem.FormDataFieldIds)}", e);
                    AppCenterManager.Instance.Report(ex, null, nameof(ProcessDownload));

                    // put back to queue if still not processed (taken from the persistent queue first, as above, so it is not held twice)
                    lock (_persistentQueue) _persistentQueue.Remove(downloadItem);
                    await TryToRequeue(downloadItem);
                }
                finally
                {
                    // Runs after every item, including the break and continue paths, so the badge
                    // follows the persistent list.
                    UpdateBadgeCounter();
                }
            }
        }

        /// <summary>
        /// Allows three retries: the counter goes 1, 2, 3, and an item that still has files with
        /// the counter at 3 is dropped and stays out of both queues.
        /// </summary>
        private async Task TryToRequeue(DownloadQueueItem downloadItem)
        {
            if (downloadItem.RetryCounter >= 3)
            {
                return;
            }

            downloadItem.RetryCounter++;

            // Goes through the full private AddToQueue, so the item is deduplicated and persisted
            // again and keeps its original QueueDate.
            await AddToQueue(downloadItem);
        }

        /// <summary>
        /// Brings one item's files onto disk and returns metadata for every file handled: files
        /// already present, history entries not on disk, and every record the server returned,
        /// including missing ones. An unknown object gives an empty list, which leaves the item
        /// unchanged for a retry.
        /// </summary>
        private async Task<List<MediaFileMetadata>> DownloadItem(DownloadQueueItem downloadItem)
        {
            var downloadedResultAIO = new List<MediaFileMetadata>();

            using (var selvedexObject = await FormDataManager.Instance.GetSelvedexObject(downloadItem.FormDataId, false, false))
            {
                if (selvedexObject == null)
                {
                    return downloadedResultAIO;
                }

                // download form data fields
                foreach (var field in selvedexObject.GetFieldsHavingFiles())
                {
                    // Local files live under media root / form definition id / field definition
                    // id, named by the value's stored string.
                    var dirMediaPath = Path.Combine(_fileAccessService.MediaDirectoryPath, selvedexObject.FormDefinitionId.ToString(), field.FormFieldDefinitionId.ToString());

                    foreach (var dataField in field.Values)
                    {
                        // Only ids still pending in this item are checked; a file already on disk
                        // is not requested from the server.
                        if (downloadItem.FormDataFieldIds.Contains(dataField.Id) && File.Exists(Path.Combine(dirMediaPath, dataField.ValueStr)))
                        {
                            // The uploaded flag is set only when UploadTask holds no pending work
                            // for the object, so an upload in progress keeps its status.
                            if (!SingletonBase<UploadTask>.Instance.IsQueuedOrProcessing(selvedexObject))
                                dataField.IsMediaUploaded = true;

                            // download already done, just remove from in progress list
                            downloadItem.FormDataFieldIds.Remove(dataField.Id);
                            downloadedResultAIO.Add(new MediaFileMetadata { FormDataFieldId = dataField.Id, FormDataId = field.SelvedexObjectId });
                        }
                    }
                }

                // download form data history fields
                foreach (var histoMediaItem in downloadItem.HistoryMediaItems.ToList())
                {
                    // Entries are removed from HistoryMediaItems inside this loop, which is why it
                    // runs over a ToList copy; the folder uses the entry's own field definition
                    // id.
                    var dirMediaPath = Path.Combine(_fileAccessService.MediaDirectoryPath, selvedexObject.FormDefinitionId.ToString(), histoMediaItem.FormFieldDefinitionId.ToString());

                    if (File.Exists(Path.Combine(dirMediaPath, histoMediaItem.Filename)))
                    {
                        downloadItem.HistoryMediaItems.RemoveAll(h => h.HistoryFieldId == histoMediaItem.HistoryFieldId);
                    }
                    else
                    {
                        downloadedResultAIO.Add(new MediaFileMetadata { FormDataFieldHistId = histoMediaItem.HistoryFieldId, FormDataId = histoMediaItem.FormDataId });
                    }
                };

                var newDownloaded = new List<Guid>();

                // ask server for files to download
                if (downloadItem.FormDataFieldIds.Any())
                {
                    // One request covers all field ids still pending after the disk check.
                    List<MediaFile>? downloadedMediaFiles = await ApiService.GetFor<IFileApi>().DownloadMediaFiles(downloadItem.FormDataFieldIds);
                    // write files
                    downloadedMediaFiles = downloadedMediaFiles ?? new List<MediaFile>();
                    foreach (var downloadedItem in downloadedMediaFiles)
                    {
                        // Records without a field id are neither written nor announced as changed,
                        // though they still reach the returned list.
                        if (downloadedItem.MetadataInfo.FormDataFieldId == null)
                            continue;

                        // Miniatures go into a "miniature" subfolder of the field's media folder.
                        string folderPath = downloadedItem.MetadataInfo.IsMiniature ? Path.Combine(GetMediaPath(downloadedItem), "miniature") : GetMediaPath(downloadedItem);
                        // skip file missing server side for less than 24h
                        if (downloadedItem.MetadataInfo.IsMissingServerSide && DateTimeOffset.Now.AddHours(-24.0) < downloadedItem.MetadataInfo.IsMissingSince)
                        {
                            continue;
                        }
                        // Files missing for 24 hours or more are not written either, but still
                        // reach the field lookup below; e.g. missing since 30 hours ago falls
                        // through, missing since 5 hours ago was skipped above.
                        if (!downloadedItem.MetadataInfo.IsMissingServerSide)
                        {
                            using (Stream fileStream = _fileAccessService.CreateFileStreamAsync(folderPath, downloadedItem.MetadataInfo.FileName))
                            {
                                await fileStream.WriteAsync(downloadedItem.Content, 0, downloadedItem.Content.Length);
                            }
                            // Releases the buffer right after writing so it does not stay in
                            // memory for the rest of the batch.
                            downloadedItem.Content = null;
                            
                            newDownloaded.Add(downloadedItem.MetadataInfo.FormDataFieldId.Value);
                        }

                        // SingleOrDefault throws if two fields of that definition hold the value
                        // id; the exception surfaces in ProcessDownload's catch and leads to a
                        // retry.
                        var field = selvedexObject.Fields.SingleOrDefault(f => f.FormFieldDefinitionId == downloadedItem.MetadataInfo.FormFieldDefinitionId && f.Values.Any(v => v.Id == downloadedItem.MetadataInfo.FormDataFieldId));
                        var dataField = field?.Values.SingleOrDefault(dataField => dataField.Id == downloadedItem.MetadataInfo.FormDataFieldId);
                        if (dataField != null && !SingletonBase<UploadTask>.Instance.IsQueuedOrProcessing(selvedexObject))
                            dataField.IsMediaUploaded = true;
                    }

                    // All records are returned, including skipped and missing ones, so
                    // ProcessDownload can apply its 48-hour rule.
                    downloadedResultAIO.AddRange(downloadedMediaFiles.Select(dr => dr.MetadataInfo));
                }

                // form data histo file download
                var newDownloadedHisto = new List<Guid>();

                // ask server for files to download
                if (downloadItem.HistoryMediaItems.Any())
                {
                    // History entries not found on disk are requested in one call; the handling
                    // below follows the field branch but sets no uploaded flag.
                    List<MediaFile>? downloadedHistoMediaFiles = await ApiService.GetFor<IFileApi>().DownloadHistoryMediaFiles(downloadItem.HistoryMediaItems);

                    // write files
                    downloadedHistoMediaFiles = downloadedHistoMediaFiles ?? new List<MediaFile>();
                    foreach (var downloadedItem in downloadedHistoMediaFiles)
                    {
                        if (downloadedItem.MetadataInfo.FormDataFieldHistId == null)
                            continue;

                        string folderPath = downloadedItem.MetadataInfo.IsMiniature ? Path.Combine(GetMediaPath(downloadedItem), "miniature") : GetMediaPath(downloadedItem);
                        // skip file missing server side for less than 24h
                        if (downloadedItem.MetadataInfo.IsMissingServerSide && DateTimeOffset.Now.AddHours(-24.0) < downloadedItem.MetadataInfo.IsMissingSince)
                        {
                            continue;
                        }
                        if (!downloadedItem.MetadataInfo.IsMissingServerSide)
                        {
                            using (Stream fileStream = _fileAccessService.CreateFileStreamAsync(folderPath, downloadedItem.MetadataInfo.FileName))
                            {
                                await fileStream.WriteAsync(downloadedItem.Content, 0, downloadedItem.Content.Length);
                            }
                            downloadedItem.Content = null;
                            newDownloadedHisto.Add(downloadedItem.MetadataInfo.FormDataFieldHistId.Value);
                        }
                    }

                    downloadedResultAIO.AddRange(downloadedHistoMediaFiles.Select(dr => dr.MetadataInfo));
                }

                // cache form data to send new photo already uploaded status
                await LocalStoreHandler.Instance.PutObject(selvedexObject.Id, selvedexObject);

                // set default photo miniature in case selvedex doesn't have it
                var defaultPhotoFormFieldId = selvedexObject.GetDefaultPhotoField()?.FormFieldDefinitionId;
                // The miniature is rebuilt, replacing any existing one, only when a returned
                // record belongs to the object's default photo field definition.
                if (defaultPhotoFormFieldId != null && downloadedResultAIO.Any(r => r.FormFieldDefinitionId == defaultPhotoFormFieldId))
                {
                    await BuildDefaultPhotoMiniature(new List<Guid> { downloadItem.FormDataId }, true);
                }

                // avoid file tunnelling : refresh is done for form data files and histo files in case auto-transition is not detected by FormDataVM, BasketVM
                foreach (var df in downloadedResultAIO.Where(r => newDownloaded.Contains(r.FormDataFieldId ?? Guid.Empty)))
                {
                    // Only files written during this call raise a change message; skipped, missing
                    // and already present files do not.
                    MessageHelper.FormDataMessageHelper.SendMediaChanged(df.FormDataId, df.FormDataFieldId!.Value);
                }

                foreach (var df in downloadedResultAIO.Where(r => newDownloadedHisto.Contains(r.FormDataFieldHistId ?? Guid.Empty)))
                {
                    MessageHelper.FormDataMessageHelper.SendMediaHistoryChanged(df.FormDataId, df.FormDataFieldHistId!.Value);
                }
            }

            return downloadedResultAIO;
        }

        /// <summary>
        /// Same folder layout as the disk checks above, built from the server metadata instead of
        /// the loaded object.
        /// </summary>
        private string GetMediaPath(MediaFile downloadedItem)
        {
            return Path.Combine(_fileAccessService.MediaDirectoryPath, downloadedItem.MetadataInfo.FormDefinitionId.ToString(), downloadedItem.MetadataInfo.FormFieldDefinitionId.ToString());
        }

        /// <summary>
        /// For each object id, writes a miniature of the default photo to its miniature path;
        /// objects with no photo value, no source file, or an existing miniature when
        /// replaceExisting is false are skipped. Errors raised while building are reported per
        /// object and the loop goes on.
        /// </summary>
        public async Task BuildDefaultPhotoMiniature(List<Guid> formDataIds, bool replaceExisting)
        {
            foreach (var formDataId in formDataIds)
            {
                using (var selvedexObject = await FormDataManager.Instance.GetSelvedexObject(formDataId, false, true))
                {
                    var photoField = selvedexObject.GetDefaultPhotoField();

                    if (string.IsNullOrEmpty(photoField?.ValueStr))
                    {
                        continue;
                    }

                    try
                    {
                        // Source is the full-size photo and destination the miniature, both
                        // resolved against the media root.
                        string sourceFilePath = Path.Combine(_fileAccessService.MediaDirectoryPath, selvedexObject.GetDefaultPhotoRelativePath(false));
                        string destinationFilePath = Path.Combine(_fileAccessService.MediaDirectoryPath, selvedexObject.GetDefaultPhotoMiniatureRelativePath());

                        if (string.IsNullOrEmpty(sourceFilePath))
                        {
                            continue;
                        }

                        // check existence
                        if (!replaceExisting && File.Exists(destinationFilePath))
                        {
                            continue;
                        }

                        // A missing source leaves any existing miniature untouched, whether or not
                        // replaceExisting is set.
                        if (!File.Exists(sourceFilePath))
                        {
                            continue;
                        }

                        // build miniature
                        ImageHelper.SaveAsMiniature(sourceFilePath, destinationFilePath);

                        // send message to refresh view
                        MessageHelper.FormDataMessageHelper.SendDefaultPhotoChanged(selvedexObject.Id);

                        // refresh form if subtypes
                        if (selvedexObject.ParentId != null)
                        {
                            FormCoordinator.Instance.RefreshSubFormList(selvedexObject.ParentId.Value);
                        }
                    }
                    catch (Exception e)
                    {
                        // photoField cannot be null here, because a null field already failed the
                        // empty-value check above.
                        var message = $"Miniature creation failed for field def id {photoField.FormFieldDefinition.Id} - photo value field id: {photoField.Id}";
                        AppCenterManager.Instance.Report(e, message, nameof(BuildDefaultPhotoMiniature));
                    }
                }
            }
        }

        /// <summary>
        /// Drops every persistent item of one object, saves the list and updates the badge; with an
        /// empty list it returns before saving. Items already in the processing queue are left
        /// there, so a worker may still take them.
        /// </summary>
        public async Task RemoveObjectFromQueue(Guid objectId)
        {
            if (!_isInitialized)
            {
                await Init();
            }

            lock (_persistentQueue)
            {
                if (_persistentQueue == null || _persistentQueue.Count == 0)
                    return;

                // remove in progress download with object id
                _persistentQueue.RemoveAll(q => q.FormDataId == objectId);
            }

            // remove from persisted state
            await LocalStoreHandler.Instance.PutObject("DownloadQueue", _persistentQueue.ToList());

            UpdateBadgeCounter();
        }

        /// <summary>
        /// Only clears the flag; workers start again through WakeUpProcessingTasks.
        /// </summary>
        public void Unlock()
        {
            _lock = false;
        }

        /// <summary>
        /// Sets the lock so each worker ends on its next take, empties both queues, then waits for
        /// running workers; the new empty list reaches the store through WaitTasksCompletion's
        /// finally block.
        /// </summary>
        public async Task StopAndLock()
        {
            _lock = true;

            // remove in progress download except for the current one
            while (_processingQueue.TryTake(out _))
            {
            }

            lock (_persistentQueue)
            {
                // The list is replaced rather than cleared; other methods lock on the field, so
                // from here on they lock on and use the new list.
                _persistentQueue = new List<DownloadQueueItem>();
            }

            await WaitTasksCompletion();
        }

        /// <summary>
        /// Polls every 500 ms until no slot holds an unfinished task, then returns the number of
        /// items left to process, or 0 when the remote is unreachable or no heartbeat came for
        /// _downloadItemTimeout minutes. E.g. a last heartbeat 11 minutes ago with a worker still
        /// running returns 0 at once.
        /// </summary>
        public async Task<int> WaitTasksCompletion()
        {
            try
            {
                while (_runningTasks.Any(t => t != null && !t.IsProcessingDone()))
                {
                    // if still no reply after timeout, release await in case remote were lost => will be restart later
                    if (DateTime.Now > _lastHeartbeat.AddMinutes(_downloadItemTimeout))
                    {
                        return 0;
                    }

                    await Task.Delay(500);
                }

                return App.IsRemoteReachable ? _processingQueue.Count : 0;
            }
            finally
            {
                // put queue in local device store
                await LocalStoreHandler.Instance.PutObject("DownloadQueue", _persistentQueue.ToList());
                UpdateBadgeCounter();
            }
        }

        /// <summary>
        /// The badge shows pending files, not items: one item with 3 field ids and 2 history
        /// entries adds 5.
        /// </summary>
        private void UpdateBadgeCounter()
        {
            lock (_persistentQueue)
            {
                int count = _persistentQueue.Select(q => q.ItemsCount).Sum();
                MessageHelper.ApplicationMessageHelper.SendBadgeDataSyncCounter(SyncBadgeType.FileDownload, count);
            }
        }
    }
}
