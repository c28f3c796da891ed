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
            // A worker ends after a backup file, which the saved queue never holds; another pass
            // runs while items are left and the server is reachable.
            do
            {
                await UploadTask.Instance.WakeUpProcessingTasks();
            }
            while (await UploadTask.Instance.WaitTasksCompletion() > 0);
        }
    }
}
