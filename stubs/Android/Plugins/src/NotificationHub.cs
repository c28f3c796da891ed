// Stands in for Azure Notification Hubs for Android (WindowsAzure.Messaging.NotificationHubs): the
// listeners are kept and the installation's tags and user are kept on the device, but Start registers
// nothing with any hub, so no installation is saved and no push arrives.
using System.Collections.Generic;
using Android.Content;

namespace WindowsAzure.Messaging.NotificationHubs
{
    public interface INotificationMessage
    {
        string Title { get; }
        string Body { get; }
        IDictionary<string, string> Data { get; }
    }

    public interface INotificationListener : Android.Runtime.IJavaObject
    {
        void OnPushNotificationReceived(Context context, INotificationMessage message);
    }

    public interface IInstallationSavedListener : Android.Runtime.IJavaObject
    {
        void OnInstallationSaved(Installation installation);
    }

    public interface IInstallationSaveFailureListener : Android.Runtime.IJavaObject
    {
        void OnInstallationSaveFailure(Java.Lang.Exception exception);
    }

    public class Installation : Java.Lang.Object
    {
        public string InstallationId { get; set; }
        public string UserId { get; set; }
        public IList<string> Tags { get; } = new List<string>();
    }

    public static class NotificationHub
    {
        /// <summary>
        /// This stub keeps the installation in memory only, with a new id each time the process
        /// starts; the Android SDK keeps its installation id across app restarts.
        /// </summary>
        private static readonly Installation Current = new Installation { InstallationId = System.Guid.NewGuid().ToString() };
        private static INotificationListener _listener;
        private static IInstallationSavedListener _savedListener;
        private static IInstallationSaveFailureListener _failureListener;

        public static void SetListener(INotificationListener listener) => _listener = listener;

        public static void SetInstallationSavedListener(IInstallationSavedListener listener) => _savedListener = listener;

        public static void SetInstallationSaveFailureListener(IInstallationSaveFailureListener listener) => _failureListener = listener;

        public static void Start(Android.App.Application application, string hubName, string connectionString)
        {
        }

        public static void SetUserId(string userId) => Current.UserId = userId;

        public static bool AddTag(string tag)
        {
            if (Current.Tags.Contains(tag))
            {
                return false;
            }

            Current.Tags.Add(tag);
            return true;
        }

        public static void ClearTags() => Current.Tags.Clear();
    }
}
