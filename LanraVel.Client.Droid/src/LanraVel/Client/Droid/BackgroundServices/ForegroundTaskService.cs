/*
 * Subclasses supply only a notification id, a message and the task. OnStartCommand promotes the
 * service to the foreground, listens for the kill message, and runs the task on a pool thread
 * whose finally block stops the service. OnDestroy undoes the message registration and removes the
 * notification.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Tools.Messages;

namespace LanraVel.Client.Droid.BackgroundServices
{
    /// <summary>
    /// A service that runs one task queue in the foreground: it shows its notification at once, runs
    /// the task until its queue is done, then stops itself; KillBackgroundServices stops it early.
    /// </summary>
    public abstract class ForegroundTaskService : Service
    {
        /// <summary>
        /// One channel shared by every subclass; their notifications differ by NotificationId.
        /// </summary>
        private const string ChannelId = "selvedex_sync";

        protected abstract int NotificationId { get; }

        protected abstract string NotificationMessage { get; }

        protected abstract Task RunTask();

        public override IBinder OnBind(Intent intent)
        {
            // Returning null makes the service start-only; clients cannot bind to it.
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // Called first, as Android expects a started foreground service to post its
            // notification promptly.
            StartForeground(NotificationId, CreateNotification());
            MessageHelper.ApplicationMessageHelper.RegisterKillBackgroundServices(this, o => StopSelf());

            // Task.Run lets OnStartCommand return at once instead of blocking the main thread for
            // the task's length.
            Task.Run(async () =>
            {
                try
                {
                    await RunTask();
                }
                catch (Exception e)
                {
                    // Failures are reported, not rethrown, and the finally block still stops the
                    // service.
                    AppCenterManager.Instance.Report(e);
                }
                finally
                {
                    StopSelf();
                }
            });

            // NotSticky: if the system kills the process, the service is not restarted.
            return StartCommandResult.NotSticky;
        }

        public override void OnDestroy()
        {
            MessageHelper.Unregister(this);
            StopForeground(true);
            base.OnDestroy();
        }

        private Notification CreateNotification()
        {
            // Notification channels exist from Android 8 on.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var notificationManager = (NotificationManager)GetSystemService(NotificationService);
                notificationManager.CreateNotificationChannel(new NotificationChannel(ChannelId, ResStrings.NotificationSync_Ttl, NotificationImportance.Low));
            }

            return new Notification.Builder(this, ChannelId)
                .SetContentTitle(ResStrings.NotificationSync_Ttl)
                .SetContentText(NotificationMessage)
                .SetSmallIcon(global::Android.Resource.Drawable.StatNotifySync)
                .SetOngoing(true)
                .Build();
        }
    }
}
