/*
 * Runs a queue that uploads locally changed objects, identified by id, to the server with a single
 * background worker. AddToQueue adds an id and sends a start-sync message, and
 * WakeUpProcessingTasks starts ProcessSync in any idle worker slot unless the lock is set.
 * ProcessSync takes ids one at a time and loads the object. It hands the object to the upload
 * queue, holds back a child whose parent still needs sync, and sends the object to the server. It
 * then stores the server's copy locally. StopAndLock sets the lock and waits through
 * WaitTasksCompletion, which gives up once the heartbeat is older than the timeout.
 */
using GalaSoft.MvvmLight.Messaging;
using LanraVel.Client.Common.Domain.Manager.Files;
using LanraVel.Client.Common.Services;
using LanraVel.Client.Common.Tools.Messages;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Framework.Model;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Tools;
using LanraVel.Common.WebApi;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Text.Json;

namespace LanraVel.Client.Common.Domain.Manager.Data
{
    public class DataSyncTask : SingletonBase<DataSyncTask>, ISingletonManageable
    {
        /// <summary>
        /// Queue entry for one object id; QueuedDateTime is set at creation and appears in the
        /// error report through ToString.
        /// </summary>
        public class QueuedItem
        {
            public Guid ObjectId { get; set; }
            public DateTimeOffset QueuedDateTime { get; set; } = DateTimeOffset.Now;

            public QueuedItem() { }
            public QueuedItem(Guid objectId)
            {
                ObjectId = objectId;
            }

            public override string ToString()
            {
                return $"ObjectId: {ObjectId} - QueuedDt: {QueuedDateTime}";
            }
        }

        /// <summary>
        /// Number of worker slots; _runningTasks and _threadsProcessingItem are indexed by slot id,
        /// so with 1 at most one ProcessSync loop runs.
        /// </summary>
        private const int RunningTasksCount = 1;
        private readonly Task[] _runningTasks = new Task[RunningTasksCount];
        private readonly BlockingCollection<QueuedItem> _processingQueue = new BlockingCollection<QueuedItem>();
        /// <summary>
        /// Per slot, the id currently being processed, or Guid.Empty when the slot is idle;
        /// IsQueuedOrProcessing and the parent check read it.
        /// </summary>
        private readonly Guid[] _threadsProcessingItem = new Guid[RunningTasksCount];
        private static int _syncItemTimeout = 5; // Minutes
        /// <summary>
        /// Refreshed by WakeUpProcessingTasks and by each item taken; WaitTasksCompletion stops
        /// waiting once it is more than _syncItemTimeout minutes old.
        /// </summary>
        private static DateTime _lastHeartbeat;
        /// <summary>
        /// Set by StopAndLock and cleared by Unlock; it prevents new workers and makes a running
        /// worker return its taken item and exit.
        /// </summary>
        private bool _lock;
        /// <summary>
        /// Failure count per object id, used to limit requeues; the entry is removed after a
        /// successful update.
        /// </summary>
        private Dictionary<Guid, int> _requeueDic = new Dictionary<Guid, int>();

        public bool IsQueued(Guid selvedexObjectId)
        {
            return _processingQueue.Any(q => q.ObjectId == selvedexObjectId);
        }

        public bool IsQueuedOrProcessing(Guid selvedexObjectId)
        {
            return IsQueued(selvedexObjectId)
                || _threadsProcessingItem.Contains(selvedexObjectId);
        }

        /// <summary>
        /// The duplicate check looks only at the queue, not at ids being processed; callers pass
        /// false to requeue an id on purpose. The start-sync message is sent even when the id was
        /// already queued.
        /// </summary>
        public void AddToQueue(Guid selvedexObjectId, bool checkIsQueuedOrProcessing = true)
        {
            try
            {
                if (checkIsQueuedOrProcessing && IsQueued(selvedexObjectId))
                {
                    return;
                }

                _processingQueue.Add(new QueuedItem(selvedexObjectId));
                MessageHelper.ApplicationMessageHelper.SendBadgeDataSyncCounter(Models.Common.SyncBadgeType.DataUpload, _processingQueue.Count);
            }
            finally
            {
                MessageHelper.ApplicationMessageHelper.SendStartDataSync();
            }
        }

        public void WakeUpProcessingTasks()
        {
            // If tasks lock is enabled, do not process the queue or start tasks
            if (_lock)
            {
                return;
            }

            _lastHeartbeat = DateTime.Now;

            for (int i = 0; i < RunningTasksCount; i++)
            {
                int taskId = i;
                var task = _runningTasks[i];

                // A slot is restarted only when it is empty or its task reports done, so a live
                // worker is not doubled.
                if (task == null || task.IsProcessingDone())
                {
                    _runningTasks[i] = ProcessSync(taskId);
                }
            }
        }

        private async Task ProcessSync(int taskId)
        {
            while (true)
            {
                // TryTake does not wait, so the worker exits when the queue is empty or the remote
                // is unreachable; a later WakeUpProcessingTasks starts it again.
                if (!App.IsRemoteReachable || !_processingQueue.TryTake(out var queuedItem))
                {
                    break;
                }

                // If tasks lock is enabled, abort the loop
                if (_lock)
                {
                    // The taken item goes back to the end of the queue, so its position can
                    // change.
                    _processingQueue.Add(queuedItem);
                    return;
                }

                _lastHeartbeat = DateTime.Now;

                // The loaded object is disposed at the end of each pass, including on continue and
                // break.
                using (var processingObsObject = await FormDataManager.Instance.GetSelvedexObject(queuedItem.ObjectId))
                {
                    try
                    {
                        if (processingObsObject == null)
                        {
                            // A missing object is dropped; the finally block still clears the slot
                            // and updates the badge.
                            continue;
                        }

                        // Add to UploadTask queue
                        await LanraVel.Client.Common.Domain.Manager.Files.UploadTask.Instance.AddToQueue(processingObsObject);

                        _threadsProcessingItem[taskId] = queuedItem.ObjectId;

                        // In case this object is a child of some parent, it should be enqueued to process only after parent sync is done
                        if (processingObsObject.ParentId != null)
                        {
                            // Getting the parent id from local db in case the object has been updated with a new parentId
                            var parent = await LocalStoreHandler.Instance.GetObject<SelvedexObjectModel>(processingObsObject.ParentId.Value);
                            // Example: child C is taken while parent P is still ToSync and absent
                            // from the queue. The queue becomes P then C, and the worker exits.
                            // The next wake-up handles P before C.
                            if (parent != null && parent.ToSync)
                            {
                                if (_processingQueue.All(i => i.ObjectId != parent.Id)
                                    && !_threadsProcessingItem.Contains(parent.Id))
                                {
                                    // If parent object is not yet in the queue, nor being processed, relaunch it
                                    AddToQueue(parent.Id);
                                }

                                // Queue the current child again to be processed later on
                                AddToQueue(processingObsObject.Id, false);

                                // We do not process the rest of this object
                                break;
                            }
                        }


                        // Update to server
                        // Notify any logger what we are syncing
                        AppLogManager.Log($"\nFormDataApi.UpdateObject with:\n{System.Text.Json.JsonSerializer.Serialize(processingObsObject)}", AppLogManager.LogType.Api);

                        // Update the item still set as ToSync, prior to sending it as is
                        var serverResult = await ApiService.GetFor<IFormDataApi>().UpdateObject(processingObsObject);

                        // Reset to not Sync
                        await FormDataManager.Instance.PrepareUsage(serverResult, false);
                        // The server's copy is stored locally with ToSync reset, so the object is
                        // not queued again for this change.
                        await FormDataManager.Instance.UpdateLocal(serverResult, true, false);

                        if (_requeueDic.ContainsKey(processingObsObject.Id))
                        {
                            _requeueDic.Remove(processingObsObject.Id);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Example: the first failure sets the count to 1 and requeues. The third
                        // failure sets it to 3 and still requeues. The fourth sets it to 4, so the
                        // id is not requeued and its count stays in the dictionary.
                        if (!_requeueDic.TryGetValue(processingObsObject.Id, out var count))
                        {
                            _requeueDic.Add(processingObsObject.Id, 0);
                        }

                        _requeueDic[processingObsObject.Id]++;

                        if (_requeueDic[processingObsObject.Id] <= 3)
                        {
                            AddToQueue(processingObsObject.Id, false);
                        }

                        var wrappingException = new Exception($"ProcessSync failed for selvedex id {queuedItem}", ex);
                        AppCenterManager.Instance.Report(wrappingException, callerMethod: "ProcessSync");
                    }
                    finally
                    {
                        // Runs for success, failure and skipped objects, so the slot never keeps a
                        // stale id.
                        _threadsProcessingItem[taskId] = Guid.Empty;

                        MessageHelper.ApplicationMessageHelper.SendBadgeDataSyncCounter(Models.Common.SyncBadgeType.DataUpload, _processingQueue.Count);
                    }
                }
            }
        }

        /// <summary>
        /// Only use this method if you want to free the sync lock without starting again
        /// </summary>
        public void Unlock()
        {
            _lock = false;
        }

        public async Task StopAndLock()
        {
            // The lock is set first so a running worker puts back the next item it takes instead
            // of processing it.
            _lock = true;

            // Wait while there are sync tasks running, with timeout
            _processingQueue.TakeWhile(q => _processingQueue.Count > 0);

            await WaitTasksCompletion();
        }

        /// <summary>
        /// Returns the number of items still queued when the workers finished and the remote is
        /// reachable. It returns 0 on heartbeat timeout or when unreachable. Polls every 500 ms.
        /// Example: if the heartbeat was at 10:00 and a worker still runs at 10:05:01, it returns
        /// 0.
        /// </summary>
        public async Task<int> WaitTasksCompletion()
        {
            try
            {
                // Wait while there are sync tasks running, with timeout
                while (_runningTasks.Any(t => t != null && !t.IsProcessingDone()))
                {
                    if (DateTime.Now > _lastHeartbeat.AddMinutes(_syncItemTimeout))
                    {
                        return 0;
                    }

                    await Task.Delay(500);
                }

                return App.IsRemoteReachable ? _processingQueue.Count : 0;
            }
            finally
            {
                // The badge is refreshed on every exit path, including the timeout return.
                MessageHelper.ApplicationMessageHelper.SendBadgeDataSyncCounter(Models.Common.SyncBadgeType.DataUpload, _processingQueue.Count);
            }
        }
    }
}
