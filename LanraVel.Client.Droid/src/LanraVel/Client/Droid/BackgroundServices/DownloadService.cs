/*
 * Runs the download queue as a foreground service with its own notification id and message.
 */
using System.Threading.Tasks;
using Android.App;
using LanraVel.Client.Common.Domain.Manager.Files;
using LanraVel.Client.Common.Resources;

namespace LanraVel.Client.Droid.BackgroundServices
{
    /// <summary>
    /// Started by the StartDownload message: works through DownloadTask's queue in the foreground.
    /// </summary>
    [Service(Name = "lanravel.client.droid.backgroundservices.DownloadService", Exported = false)]
    public class DownloadService : ForegroundTaskService
    {
        protected override int NotificationId => 1003;

        protected override string NotificationMessage => ResStrings.NotificationSyncDownload_Msg;

        protected override async Task RunTask()
        {
            // One wake-up and one wait, with no further pass; the base class stops the service as
            // soon as this returns.
            await DownloadTask.Instance.WakeUpProcessingTasks();
            await DownloadTask.Instance.WaitTasksCompletion();
        }
    }
}
