// Stands in for Mono.Android's Android.App: Application (the application context, which here also
// plays the system's part: it starts and stops services on the main looper, lists the running ones
// and shows notifications by printing them), Activity with its lifecycle, Service, the manifest
// attributes, ActivityManager, notifications, and Instrumentation, through which the host calls an
// activity's lifecycle methods as Android does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        private static Application _context;
        private readonly Dictionary<Type, Service> _services = new Dictionary<Type, Service>();
        private readonly ActivityManager _activityManager;
        private readonly NotificationManager _notificationManager = new NotificationManager();
        private int _lastStartId;

        public Application() : base(null)
        {
            _activityManager = new ActivityManager(this);
            if (_context == null)
            {
                _context = this;
            }
        }

        public static Context Context => _context ?? new Application();

        public static SynchronizationContext SynchronizationContext { get; } = new LooperSynchronizationContext();

        public virtual void OnCreate()
        {
        }

        /// <summary>
        /// The package name comes from the entry assembly's name in lower case, where Android takes
        /// it from the app's manifest.
        /// </summary>
        public override string PackageName { get; } = (Assembly.GetEntryAssembly()?.GetName().Name ?? "app").ToLowerInvariant();

        public override Context ApplicationContext => this;

        public override Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case ActivityService:
                    return _activityManager;
                case NotificationService:
                    return _notificationManager;
                default:
                    return null;
            }
        }

        public override ComponentName StartService(Intent service)
        {
            // As Android's activity manager does, the service is listed as running from the request
            // on; it is created and given the start on the main looper.
            Service instance;
            var created = false;
            lock (_services)
            {
                if (!_services.TryGetValue(service.ComponentType, out instance))
                {
                    instance = (Service)Activator.CreateInstance(service.ComponentType);
                    instance.Attach(this);
                    _services[service.ComponentType] = instance;
                    created = true;
                }
            }

            new Handler(Looper.MainLooper).Post(() =>
            {
                if (created)
                {
                    instance.OnCreate();
                }

                // The flags passed are always 0 and the returned StartCommandResult is ignored,
                // whereas Android uses that result to decide whether and how to restart the
                // service after its process is killed.
                instance.OnStartCommand(service, 0, Interlocked.Increment(ref _lastStartId));
            });

            return service.Component;
        }

        public override ComponentName StartForegroundService(Intent service) => StartService(service);

        internal void Stop(Service instance)
        {
            // A stopped service leaves the running list at once; a start after that creates a new one.
            lock (_services)
            {
                if (!_services.TryGetValue(instance.GetType(), out var running) || running != instance)
                {
                    return;
                }

                _services.Remove(instance.GetType());
            }

            new Handler(Looper.MainLooper).Post(instance.OnDestroy);
        }

        internal IList<ActivityManager.RunningServiceInfo> RunningServices()
        {
            lock (_services)
            {
                return _services.Keys.Select(t => new ActivityManager.RunningServiceInfo
                {
                    Process = PackageName,
                    Service = new ComponentName(PackageName, t.FullName),
                }).ToList();
            }
        }

        private sealed class LooperSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                new Handler(Looper.MainLooper).Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Looper.MainLooper.IsCurrentThread)
                {
                    d(state);
                    return;
                }

                using (var done = new ManualResetEventSlim())
                {
                    Post(s => { try { d(s); } finally { done.Set(); } }, state);
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper() : base(Application.Context)
        {
        }
    }

    public class Activity : ContextThemeWrapper
    {
        public Application Application => (Application)ApplicationContext;

        public virtual ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

        public Android.Views.Window Window => _window ??= new Android.Views.Window(this);
        private Android.Views.Window _window;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        public virtual void OnLowMemory()
        {
        }

        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
            {
                action();
                return;
            }

            new Handler(Looper.MainLooper).Post(action);
        }

        internal void PerformCreate(Bundle bundle) => OnCreate(bundle);
        internal void PerformStart() => OnStart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();
    }

    public class Instrumentation : Java.Lang.Object
    {
        public void CallActivityOnCreate(Activity activity, Bundle icicle) => activity.PerformCreate(icicle);
        public void CallActivityOnStart(Activity activity) => activity.PerformStart();
        public void CallActivityOnResume(Activity activity) => activity.PerformResume();
        public void CallActivityOnPause(Activity activity) => activity.PerformPause();
        public void CallActivityOnStop(Activity activity) => activity.PerformStop();
        public void CallActivityOnDestroy(Activity activity) => activity.PerformDestroy();
    }

    public enum StartCommandResult
    {
        Sticky = 1,
        NotSticky = 2,
        RedeliverIntent = 3,
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2,
    }

    public abstract class Service : ContextWrapper
    {
        protected Service() : base(null)
        {
        }

        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            return StartCommandResult.Sticky;
        }

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnDestroy()
        {
        }

        /// <summary>
        /// Here this only posts the notification, which Notify prints, whereas Android also puts
        /// the service into the foreground state.
        /// </summary>
        public void StartForeground(int id, Notification notification)
        {
            ((NotificationManager)GetSystemService(NotificationService)).Notify(id, notification);
        }

        /// <summary>
        /// Empty in this stub, unlike Android, which takes the service out of the foreground state
        /// and, when removeNotification is true, removes its notification.
        /// </summary>
        public void StopForeground(bool removeNotification)
        {
        }

        public void StopSelf()
        {
            ((Application)ApplicationContext).Stop(this);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public bool NoHistory { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public string Name { get; set; }
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Label { get; set; }
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
    }

    public class ActivityManager : Java.Lang.Object
    {
        private readonly Application _application;

        internal ActivityManager(Application application)
        {
            _application = application;
        }

        public IList<RunningServiceInfo> GetRunningServices(int maxNum)
        {
            return _application.RunningServices().Take(maxNum).ToList();
        }

        public class RunningServiceInfo : Java.Lang.Object
        {
            public string Process { get; set; }
            public ComponentName Service { get; set; }
        }
    }

    public enum NotificationImportance
    {
        Low = 2,
        Default = 3,
        High = 4,
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
    }

    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; private set; }
        public string Title { get; private set; }
        public string Text { get; private set; }

        public class Builder : Java.Lang.Object
        {
            private readonly Notification _notification = new Notification();

            public Builder(Context context, string channelId)
            {
                _notification.ChannelId = channelId;
            }

            public Builder SetContentTitle(string title)
            {
                _notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.Text = text;
                return this;
            }

            /// <summary>
            /// The icon is dropped here, while Android keeps it and shows it with the notification.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;

            public Builder SetOngoing(bool ongoing) => this;

            public Notification Build() => _notification;
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        private readonly Dictionary<string, NotificationChannel> _channels = new Dictionary<string, NotificationChannel>();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            // Channels are stored but Notify never looks them up, so a notification whose
            // ChannelId names no channel is still printed, unlike Android 8 and later, which does
            // not show it.
            _channels[channel.Id] = channel;
        }

        /// <summary>The stand-in device shows a notification by printing it.</summary>
        public void Notify(int id, Notification notification)
        {
            Console.WriteLine($"[notification {id}] {notification.Title}: {notification.Text}");
        }

        /// <summary>
        /// Empty in this stub, unlike Android, which removes the notification shown under this id.
        /// </summary>
        public void Cancel(int id)
        {
        }
    }
}
