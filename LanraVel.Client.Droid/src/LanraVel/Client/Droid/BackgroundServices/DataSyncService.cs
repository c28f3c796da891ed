using System.Threading.Tasks;
using Android.App;
using LanraVel.Client.Common.Domain.Manager.Data;
using LanraVel.Client.Common.Resources;

namespace LanraVel.Client.Droid.BackgroundServices
{
    /// <summary>
    /// Started by the StartDataSync message: works through DataSyncTask's queue in the foreground.
    /// </summary>
    [Service(Name = "lanravel.client.droid.backgroundservices.DataSyncService", Exported = false)]
    public class DataSyncService : ForegroundTaskService
    {
        protected override int NotificationId => 1001;

        protected override string NotificationMessage => ResStrings.NotificationSyncData_Msg;

        protected override async Task RunTask()
        {
            // A worker ends when it puts a child back behind its parent; another pass runs while
            // items are left and the server is reachable.
            do
            {
                DataSyncTask.Instance.WakeUpProcessingTasks();
            }
            while (await DataSyncTask.Instance.WaitTasksCompletion() > 0);
        }
    }
}
