/*
 * Keeps a queue of media field values and backup files and uploads them to the server's file API
 * with up to five concurrent workers. Media items live in two collections: a blocking processing
 * queue that workers take from, and a persistent list saved under the "UploadQueue" key so pending
 * uploads survive a restart; Init reloads that list into the queue. AddToQueue feeds both
 * collections, WakeUpProcessingTasks starts workers, and each worker records the value it is
 * uploading in its own slot so other workers skip duplicates. StopAndLock drains everything and
 * blocks new work until Unlock, and WaitTasksCompletion waits for workers and saves the list.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using LanraVel.Client.Common.Domain.Manager.Data;
using LanraVel.Client.Common.Models.Common;
using LanraVel.Client.Common.Services;
using LanraVel.Client.Common.Services.Interfaces;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Tools;
using LanraVel.Common.Tools.Files;
using LanraVel.Common.WebApi;
using Unit.Common.Tools;
using Xamarin.Essentials;
using ApplicationMessageHelper = LanraVel.Client.Common.Tools.Messages.MessageHelper.ApplicationMessageHelper;

namespace LanraVel.Client.Common.Domain.Manager.Files {
  public class UploadTask : SingletonBase<UploadTask>, ISingletonManageable {
    /// <summary>
    /// Resolved once from the IoC container; its MediaDirectoryPath is the root under which media
    /// files are looked up.
    /// </summary>
    private readonly IFileAccessService _fileAccessService = IoCHelper.Instance.GetInstance<IFileAccessService>();
    /// <summary>
    /// One slot per worker; the index is the taskId handed to ProcessUpload and also indexes
    /// _threadsProcessingItem.
    /// </summary>
    private readonly Task[] _runningTasks = new Task[RunningTasksCount];
    /// <summary>
    /// Minutes without a heartbeat after which WaitTasksCompletion stops waiting.
    /// </summary>
    private static int _uploadItemTimeout = 10;

    /// <summary>
    /// One unit of upload work: either a media value of a form object (IsSelvedexObject true) or a
    /// backup file identified only by FilePath.
    /// </summary>
    public class UploadQueueItem {
      public bool IsSelvedexObject { get; set; } = true;

      /// <summary>
      /// Used by Json.NET when the persistent list is read back from local store in Init.
      /// </summary>
      [JsonConstructor]
      public UploadQueueItem() {
      }

      /// <summary>
      /// Stores only identifiers, not content; the file name and bytes are looked up again from the
      /// stored object when the upload runs.
      /// </summary>
      public UploadQueueItem(ListItemValueModel liVm, Guid formDataId) {
        DataFieldId = liVm.Id;
        FormDataId = formDataId;
        FormDefinitionId = liVm.FormFieldDefinition.FormDefinitionId;
        FormFieldDefinitionId = liVm.FormFieldDefinition.Id;
        DataFieldChangeDt = liVm.ChangeDateOffset;
        IsMediaHighQuality = liVm.IsMediaHighQuality;
        MediaType = liVm.FormFieldDefinition.FieldType.ToMediaFileType();
      }

      /// <summary>
      /// Backup items leave every Guid at its default, so all of them share the same empty
      /// DataFieldId.
      /// </summary>
      public UploadQueueItem( string filePath) {
        FilePath = filePath;
        IsSelvedexObject = false;
      }

      public Guid DataFieldId { get; set; }
      public Guid FormDataId { get; set; }
      public Guid FormDefinitionId { get; set; }
      public Guid FormFieldDefinitionId { get; set; }
      public DateTimeOffset DataFieldChangeDt { get; set; }
      public bool IsMediaHighQuality { get; set; }
      public string FilePath { get; set; }
      public MediaFileType MediaType { get; set; }

      public override string ToString() {
        return $"SelvedexObjectId: {FormDataId} / DataFieldId: {DataFieldId} / FilePath: "+
               $"{FilePath} / IsSelvedexObject: {IsSelvedexObject}";
      }
    }

    /// <summary>
    /// Media items not yet finished; saved to local store, and its count is what the badge shows.
    /// Replaced by Init and by StopAndLock.
    /// </summary>
    private List<UploadQueueItem> _persistentQueue = new List<UploadQueueItem>();
    private readonly BlockingCollection<UploadQueueItem> _processingQueue = new BlockingCollection<UploadQueueItem>();
    /// <summary>
    /// Slot i holds the DataFieldId and change date that worker i is uploading, or default when
    /// idle; accessed under a lock on the array itself.
    /// </summary>
    private readonly KeyValuePair<Guid, DateTimeOffset>[] _threadsProcessingItem = new
      KeyValuePair<Guid, DateTimeOffset>[RunningTasksCount];

    private const int RunningTasksCount = 5;
    /// <summary>
    /// Refreshed on each wake-up and each taken item; WaitTasksCompletion measures its timeout from
    /// it.
    /// </summary>
    private static DateTime _lastHeartbeat;

    private bool _isInitialized;
    /// <summary>
    /// Set by StopAndLock; makes WakeUpProcessingTasks do nothing and makes running workers return
    /// at their next item.
    /// </summary>
    private bool _lock;

    public async Task Init() {
      // Null when nothing was stored yet, in which case the current list is kept.
      var savedPersistentQueue =
        await LocalStoreHandler.Instance.GetObject<List<UploadQueueItem>>("UploadQueue");

      lock (_persistentQueue) {
        if (savedPersistentQueue != null) {
          _persistentQueue = savedPersistentQueue;
        }

        // Skips values whose DataFieldId is already waiting, so a repeated Init does not queue the
        // same value twice.
        _persistentQueue.ForEach(q => {
          if (_processingQueue.Any(i => i.DataFieldId == q.DataFieldId)) {
            return;
          }

          _processingQueue.Add(q);
        });
      }

      _isInitialized = true;

      UpdateBadgeCounter();

      // Skipped on the very first launch. QueueBackupUpload clears its device flag even when it
      // fails; CheckServerMissingMediaFiles clears its flag only after it got the server list.
      if (!VersionTracking.IsFirstLaunchEver &&
          UserManager.Instance.MyDevice.UploadServerMissingFiles) {
        await CheckServerMissingMediaFiles();
      }

      if (!VersionTracking.IsFirstLaunchEver && UserManager.Instance.MyDevice.UploadBackup) {
        await QueueBackupUpload();
      }
    }

    /// <summary>
    /// True when a queued item belongs to this object, or when any worker slot key is one of its
    /// files as judged by ContainsFile.
    /// </summary>
    public bool IsQueuedOrProcessing(SelvedexObjectModel selvedexObject) {
      lock (_threadsProcessingItem) {
        return _processingQueue.Any(q => q.FormDataId == selvedexObject.Id) ||
               _threadsProcessingItem.Any(i => selvedexObject.ContainsFile(i.Key));
      }
    }

    /// <summary>
    /// Only media fields and only values not yet uploaded; each value is awaited in turn so the
    /// list writes happen one after another.
    /// </summary>
    public async Task AddToQueue(SelvedexObjectModel selvedexObject) {
      var fields = selvedexObject.Fields.Where(f => f.FormFieldDefinition.IsMedia()).ToList();
      foreach (var field in fields) {
        foreach (var liVm in field.Values.Where(v => !v.IsMediaUploaded)) {
          await AddToQueue(liVm, selvedexObject.Id);
        }
      }
    }

    /// <summary>
    /// A value already waiting is skipped whatever its change date; one being uploaded is skipped
    /// only if the change date matches, so a newer edit of a value in flight is queued again.
    /// </summary>
    public async Task AddToQueue(ListItemValueModel liVm, Guid formDataId) {
      try {
        if (!_isInitialized) {
          await Init();
        }

        if (_processingQueue.Any(li => li.DataFieldId == liVm.Id)) {
          return;
        }

        lock (_threadsProcessingItem) {
          if (_threadsProcessingItem.Any(i => i.Key == liVm.Id &&
                                              i.Value == liVm.ChangeDateOffset)) {
            return;
          }
        }

        var uploadQueueItem = new UploadQueueItem(liVm, formDataId);

        _processingQueue.Add(uploadQueueItem);

        lock (_persistentQueue) {
          _persistentQueue.Add(uploadQueueItem);
        }

        // The whole list is written after each add so a restart resumes from it.
        await LocalStoreHandler.Instance.PutObject("UploadQueue", _persistentQueue.ToList());

        UpdateBadgeCounter();
      }
      finally {
        // Sent from finally, so the start signal also goes out on the early returns and when
        // queuing throws.
        ApplicationMessageHelper.SendStartUpload();
      }
    }

    public async Task WakeUpProcessingTasks() {
      if (_lock) {
        return;
      }

      if (!_isInitialized) {
        await Init();
      }

      _lastHeartbeat = DateTime.Now;

      for (var taskId = 0; taskId < RunningTasksCount; taskId++) {
        var threadId = taskId;

        var task = _runningTasks[taskId];

        // Empty or finished slots get a new worker and running ones are left alone, which caps the
        // workers at five.
        if (task == null || task.IsProcessingDone()) {
          _runningTasks[taskId] = ProcessUpload(threadId);
        }
      }
    }

    private async Task ProcessUpload(int taskId) {
      // TryTake does not block. A worker ends when the queue is empty, the remote is
      // unreachable or it puts an item back, and WakeUpProcessingTasks has to start it again.
      while (App.IsRemoteReachable && _processingQueue.TryTake(out var uploadItem)) {
        if (_lock) {
          return;
        }

        _lastHeartbeat = DateTime.Now;

        try {
          lock (_threadsProcessingItem) {
            // If another worker already holds this DataFieldId with the same change date, the item
            // is dropped from the processing queue but stays in the persistent list. A newer change
            // goes back to the queue and this worker ends. The check applies only to media
            // items, because all backup items share an empty DataFieldId.
            if (_threadsProcessingItem.Any(i => uploadItem.IsSelvedexObject &&
                                                i.Key == uploadItem.DataFieldId)) {
              if (_threadsProcessingItem.Any(i => i.Key == uploadItem.DataFieldId &&
                                                  i.Value != uploadItem.DataFieldChangeDt)) {
                _processingQueue.Add(uploadItem);
                break;
              }

              continue;
            }

            // Claims this worker's slot before the upload so concurrent workers and AddToQueue see
            // the value as in flight.
            _threadsProcessingItem[taskId] =
              new KeyValuePair<Guid, DateTimeOffset>(uploadItem.DataFieldId,
                uploadItem.DataFieldChangeDt);
          }

          if (uploadItem.IsSelvedexObject) {
            await UploadFileField(uploadItem);
          }
          else {
            await UploadBackupFile(uploadItem);
          }

          // After a successful upload the item leaves the persistent list. Remove compares by
          // reference, as UploadQueueItem does not override Equals; this matches because Init and
          // AddToQueue put the same object into both collections. An empty list, as StopAndLock
          // leaves it, ends the worker.
          lock (_persistentQueue) {
            if (_persistentQueue.Count == 0) {
              break;
            }

            _persistentQueue.Remove(uploadItem);
          }
        }
        catch (Exception e) {
          // A failed item goes back to the end of the queue and this worker ends, so the item is
          // retried when the workers are started again.
          _processingQueue.Add(uploadItem);

          var exception = new Exception($"Upload failed for {uploadItem}, will retry", e);

          SingletonBase<AppCenterManager>.Instance.Report(exception);
          break;
        }
        finally {
          lock (_threadsProcessingItem) {
            // Frees the slot on every path, including continue, break and exceptions.
            _threadsProcessingItem[taskId] = default;
          }

          UpdateBadgeCounter();
        }
      }
    }

    private async Task UploadFileField(UploadQueueItem uploadQueueItem) {
      // The loaded object is disposed when the method ends.
      using var selvedexObject =
        await FormDataManager.Instance.GetSelvedexObject(uploadQueueItem.FormDataId);
      // The value is found by its field definition and its own id. If the object, field or value
      // is gone, or it is already uploaded, the method returns normally and the caller counts the
      // item as done.
      var field = selvedexObject?.GetFieldsHavingFiles()
        .SingleOrDefault(f => f.FormFieldDefinitionId == uploadQueueItem.FormFieldDefinitionId &&
                              f.Values.Any(v => v.Id == uploadQueueItem.DataFieldId));
      var fieldValue = field?.Values.SingleOrDefault(v => v.Id == uploadQueueItem.DataFieldId);
      if (fieldValue is
          null || fieldValue.IsMediaUploaded) {
        return;
      }

      // Layout is media root / FormDefinitionId / FormFieldDefinitionId / file name; with root
      // "/m", ids A and B and value "x.jpg" the file is "/m/A/B/x.jpg".
      var dirPath = Path.Combine(Path.Combine(_fileAccessService.MediaDirectoryPath,
          uploadQueueItem.FormDefinitionId.ToString(), uploadQueueItem.FormFieldDefinitionId.ToString()));
      var filePath = Path.Combine(dirPath, fieldValue.ValueStr);
      // A missing local file is reported but not thrown, so the item is dropped instead of
      // retried.
      if (!File.Exists(filePath)) {
        var refErr = $"Local file not found. Upload failed for " +
                     $"{dirPath}/{fieldValue.ValueStr} / formData: {selvedexObject.Id} / " +
                     $"{selvedexObject.Number} - {selvedexObject.Name}";

        SingletonBase<AppCenterManager>.Instance.Report(refErr);
        return;
      }

      byte[] content;

      // For photos, a high-quality item is compressed with quality 95 and max width 3600;
      // otherwise the device's PhotoQualityVl and PhotoMaxWidth are used.
      if (fieldValue.FormFieldDefinition.FieldType == FormFieldType.Photo) {
        try {
          content = ImageHelper.CompressImageToByteArray(
            filePath,
            uploadQueueItem.IsMediaHighQuality
              ? 95
              : UserManager.Instance.MyDevice.PhotoQualityVl,
            uploadQueueItem.IsMediaHighQuality
              ? 3600
              : UserManager.Instance.MyDevice.PhotoMaxWidth, false);
        }
        catch (Exception e) {
          // If compression throws, the failure is reported and the raw file bytes are sent
          // instead, so the upload still happens.
          var exception = $"CompressImageToByteArray failed for {filePath} with: {e.Message}";
          SingletonBase<AppCenterManager>.Instance.Report(exception);

          content = File.ReadAllBytes(filePath);
        }
      }
      else {
        content = File.ReadAllBytes(filePath);
      }

      // FileId is the value's own id and FormDataId the object's id, tying the server copy to this
      // value.
      var fileUpload = new FileUpload {
        FileId = fieldValue.Id,
        FormDataId = selvedexObject.Id,
        FileName = Path.GetFileName(filePath),
        Content = content,
        IsHighQuality = uploadQueueItem.IsMediaHighQuality,
        MediaType = uploadQueueItem.MediaType,
        AppVersion = VersionTracking.CurrentVersion
      };

      // An exception here propagates to ProcessUpload, which puts the item back for retry.
      await ApiService.GetFor<IFileApi>().UploadFieldFile(fileUpload);

      // The flag is set and stored only after the server call returned, and not while a newer
      // change of this value is still waiting in the persistent list.
      lock (_persistentQueue) {
        if (_persistentQueue.Any(i => i.DataFieldId == uploadQueueItem.DataFieldId &&
                                      i.DataFieldChangeDt > uploadQueueItem.DataFieldChangeDt)) {
          return;
        }
      }

      fieldValue.IsMediaUploaded = true;

      // The updated object is saved under its id so the uploaded flag survives a restart.
      await LocalStoreHandler.Instance.PutObject(selvedexObject.Id, selvedexObject);
    }

    /// CheckServerMissingMediaFiles is a precaution (forwared and backward) in case
    /// files were not uploaded during the initial sync between client and server.
    /// We match "live" available list from the server with "live" **local** fieldValue.
    /// if a matching local file is found, then we resume an upload.
    public async Task CheckServerMissingMediaFiles() {
      try {
        var missingMediaFiles = await ApiService.GetFor<IFileApi>().GetMissingMediaFiles();
        foreach (var missingFile in missingMediaFiles) {
          try {
            using var selvedexObject = await FormDataManager.Instance
              .GetSelvedexObject(missingFile.MetadataInfo.FormDataId);

            var field = selvedexObject?.GetFieldsHavingFiles()
              .SingleOrDefault(f => f.FormFieldDefinitionId == missingFile.MetadataInfo.FormFieldDefinitionId &&
                                    f.Values.Any(v => v.ValueStr == missingFile.MetadataInfo.FileName));
            var fieldValue = field?.Values
              .SingleOrDefault(v => v.ValueStr == missingFile.MetadataInfo.FileName);
            if (fieldValue is null) {
              continue;
            }

            var dirPath = Path.Combine(Path.Combine(_fileAccessService.MediaDirectoryPath,
              missingFile.MetadataInfo.FormDefinitionId.ToString(),
              missingFile.MetadataInfo.FormFieldDefinitionId.ToString()));
            var filePath = Path.Combine(dirPath, fieldValue.ValueStr);
            if (!File.Exists(filePath)) {
              continue;
            }

            // Reset so UploadFileField does not skip the value as already uploaded.
            fieldValue.IsMediaUploaded = false;

            await LocalStoreHandler.Instance.PutObject(selvedexObject.Id, selvedexObject);
            await AddToQueue(fieldValue, selvedexObject.Id);
          }
          catch (Exception e) {
            // Per-file failures are written to the console and the loop goes on with the next
            // file.
            Console.WriteLine(e);
            // Intentionally left blank as we attempt to resume all upload files
          }
        }

        // Reached only when the server list was fetched; if that call throws, the flag stays set
        // and the next Init tries again.
        UserManager.Instance.MyDevice.UploadServerMissingFiles = false;
        await UserManager.Instance.SaveUserAndDevice(false);
      }
      catch (Exception e) {
        var exception = new Exception(e.Message);

        SingletonBase<AppCenterManager>.Instance.Report(exception, null, "UploadFileField");
      }
    }

    public async Task QueueBackupUpload() {
      try {
        // Any backup item already waiting makes this return, so repeated calls do not queue a
        // second set.
        if (_processingQueue.Any(i => i.IsSelvedexObject == false)) {
          return;
        }

        // The database file and its -shm and -wal companions, then a second database, are each
        // queued only if present. Backup items go only to the processing queue, so they are not
        // persisted and not counted on the badge.
        var dbPath = Path.Combine(FileSystem.AppDataDirectory, "userblobs.db");
        if (File.Exists(dbPath)) {
          _processingQueue.Add(new UploadQueueItem(dbPath));
        }

        dbPath = Path.Combine(FileSystem.AppDataDirectory,
          "userblobs.db" + "-shm");
        if (File.Exists(dbPath)) {
          _processingQueue.Add(new UploadQueueItem(dbPath));
        }

        dbPath = Path.Combine(FileSystem.AppDataDirectory,
          "userblobs.db" + "-wal");
        if (File.Exists(dbPath)) {
          _processingQueue.Add(new UploadQueueItem(dbPath));
        }

        dbPath = Path.Combine(FileSystem.AppDataDirectory, "LanraVelDatabase.db3");
        if (File.Exists(dbPath)) {
          _processingQueue.Add(new UploadQueueItem(dbPath));
        }

        // selvedexObjects
        var backupObsObjFile = Path.Combine(FileSystem.AppDataDirectory, "SelvedexObjects.json");
        // Rebuilt on every call from a fresh JSON snapshot of all stored objects.
        if (File.Exists(backupObsObjFile)) {
          File.Delete(backupObsObjFile);
        }

        var selvedexObjects =
          await LocalStoreHandler.Instance.GetAllObjects<SelvedexObjectModel>();
        File.WriteAllText(backupObsObjFile, JsonConvert.SerializeObject(selvedexObjects));
        _processingQueue.Add(new UploadQueueItem(backupObsObjFile));

        ApplicationMessageHelper.SendStartUpload();
      }
      finally {
        // Cleared and saved in finally, so the backup is not requested again even if queuing
        // threw.
        UserManager.Instance.MyDevice.UploadBackup = false;
        await UserManager.Instance.SaveUserAndDevice(false);
      }
    }

    private async Task UploadBackupFile(UploadQueueItem uploadQueueItem) {
      var filePath = uploadQueueItem.FilePath;
      if (!File.Exists(filePath)) {
        return;
      }

      // Each backup upload gets a new random FileId and carries no form identifiers.
      var fileUpload = new FileUpload {
        FileId = Guid.NewGuid(),
        FileName = Path.GetFileName(filePath),
        Content = File.ReadAllBytes(filePath),
        AppVersion = VersionTracking.CurrentVersion
      };

      await ApiService.GetFor<IFileApi>().UploadBackupFile(fileUpload);
    }

    public void Unlock() {
      _lock = false;
    }

    /// <summary>
    /// Order matters: locking first stops workers taking items, then the queue is drained, the list
    /// cleared, and the running workers awaited.
    /// </summary>
    public async Task StopAndLock() {
      _lock = true;

      while (_processingQueue.TryTake(out _)) {
      }

      lock (_persistentQueue) {
        _persistentQueue = new List<UploadQueueItem>();
      }

      await WaitTasksCompletion();
    }

    /// <summary>
    /// Polls every 500 ms while any worker runs. It returns 0 once the last heartbeat is more than
    /// _uploadItemTimeout (10) minutes old, and otherwise the number of items still queued, or 0
    /// when the remote is unreachable.
    /// </summary>
    public async Task<int> WaitTasksCompletion() {
      try {
        while (_runningTasks.Any(t => t is
                                      not null && !t.IsProcessingDone())) {
          if (DateTime.Now > _lastHeartbeat.AddMinutes(_uploadItemTimeout)) {
            return 0; // no internet! cancel and assume nothing left to upload
          }

          await Task.Delay(500);
        }

        return !App.IsRemoteReachable ? 0 : _processingQueue.Count;
      }
      finally {
        // Runs on every return, so the list is saved and the badge refreshed even after a timeout.
        await LocalStoreHandler.Instance.PutObject("UploadQueue", _persistentQueue.ToList());

        UpdateBadgeCounter();
      }
    }

    /// <summary>
    /// The badge counts only persistent media items, not queued backup files.
    /// </summary>
    private void UpdateBadgeCounter() {
      lock (_persistentQueue) {
        ApplicationMessageHelper.SendBadgeDataSyncCounter(SyncBadgeType.FileUpload,
          _persistentQueue.Count);
      }
    }
  }
}
