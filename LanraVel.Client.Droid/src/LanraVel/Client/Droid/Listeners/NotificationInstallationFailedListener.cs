/*
 * Reports a failed save of the notification hub installation through AppCenterManager with a fixed
 * message; nothing else is done.
 */
using LanraVel.Client.Common.Domain.Manager;
using WindowsAzure.Messaging.NotificationHubs;

namespace LanraVel.Client.Droid.Listeners
{
    public class NotificationInstallationFailedListener : Java.Lang.Object, IInstallationSaveFailureListener
    {
        public void OnInstallationSaveFailure(Java.Lang.Exception exception)
        {
            AppCenterManager.Instance.Report(exception, "Notification hub installation failed");
        }
    }
}
