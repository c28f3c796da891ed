using System.Threading.Tasks;
using Android.App;
using LanraVel.Client.Common.Domain.Manager.Files;
using LanraVel.Client.Common.Resources;

namespace LanraVel.Client.Droid.BackgroundServices
{
    /// <summary>
    /// Started by the StartUpload message: works through UploadTask's queue in the foreground.
    /// </summary>
    [Service(Name = "lanravel.client.droid.backgroundservices.UploadService", Exported = false)]
    public class UploadService : ForegroundTaskService
    {
        protected override int NotificationId => 1002;

        protected override string NotificationMessage => ResStrings.NotificationSyncUpload_Msg;

        protected override async Task RunTask()
        {
            await UploadTask.Instance.WakeUpProcessingTasks();
            await UploadTask.Instance.WaitTasksCompletion();
        }
    }
}
