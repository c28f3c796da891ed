/*
 * Starts the Android app. It sets the static Instance and initializes Xamarin.Essentials. It then
 * registers messenger handlers that launch the data-sync, upload and download services, and starts
 * the notification hub with its listeners. Next it initializes Forms, maps, popups, SVG and the
 * view-model locator, then loads App. Each handler asks ActivityManager, through IsServiceRunning,
 * whether its service already runs, and otherwise starts it, in the foreground on Android 8 and
 * later. Permission results go to Xamarin.Essentials before the base handler, and low memory shows
 * a toast before the base call.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Plugin.CurrentActivity;
using GalaSoft.MvvmLight.Messaging;
using LanraVel.Client.Common;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Client.Common.Tools.Messages;
using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Droid.BackgroundServices;
using LanraVel.Client.Droid.Listeners;
using LanraVel.Client.Droid.ViewModels;
using LanraVel.Common.Framework.Manager;
using Syncfusion.XForms.Android.PopupLayout;
using WindowsAzure.Messaging.NotificationHubs;
using Xamarin;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Svg.Droid;

namespace LanraVel.Client.Droid
{
    [Activity(Label = "Selvedex", Icon = "@mipmap/icon", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenLayout | ConfigChanges.UiMode | ConfigChanges.ScreenSize | ConfigChanges.SmallestScreenSize, NoHistory = false)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Hold the intents of the most recently started services; each is replaced whenever its
        /// handler starts that service again.
        /// </summary>
        private Intent _downloadTaskService;
        private Intent _uploadTaskService;
        private Intent _datasyncTaskService;

        // keep a reference of our MainActivity instance
        public static MainActivity Instance { get; private set; }
        protected override void OnCreate(Bundle bundle)
        {
            // Set first so the static Instance points to this activity before any later setup
            // runs.
            Instance = this;

            // connect the Android Activity to the C# instance
            Xamarin.Essentials.Platform.Init(this, bundle);

            base.OnCreate(bundle);

            // Registered with this activity as recipient; the payload o is not read. If the
            // service is already running, the handler returns, so repeated messages do nothing
            // while it runs.
            MessageHelper.ApplicationMessageHelper.RegisterStartDataSync(this, (o) =>
            {
                if (IsServiceRunning(this, typeof(DataSyncService)))
                {
                    return;
                }
                _datasyncTaskService = new Intent(this, typeof(DataSyncService));
                // From Android 8 on, a service started while the app may be in the background must
                // go through StartForegroundService, and the service must then promote itself with
                // StartForeground.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O) // O is Android 8
                {
                    StartForegroundService(_datasyncTaskService);
                }
                else
                {
                    StartService(_datasyncTaskService);
                }

            }
                              );

            MessageHelper.ApplicationMessageHelper.RegisterStartUpload(this, (o) =>
            {
                if (IsServiceRunning(this, typeof(UploadService)))
                {
                    return;
                }
                _uploadTaskService = new Intent(this, typeof(UploadService));
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O) // O is Android 8
                {
                    StartForegroundService(_uploadTaskService);
                }
                else
                {
                    StartService(_uploadTaskService);
                }

            }
                              );

            MessageHelper.ApplicationMessageHelper.RegisterStartDownload(this, (o) =>
            {
                if (IsServiceRunning(this, typeof(DownloadService)))
                {
                    return;
                }
                _downloadTaskService = new Intent(this, typeof(DownloadService));
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O) // O is Android 8
                {
                    StartForegroundService(_downloadTaskService);
                }
                else
                {
                    StartService(_downloadTaskService);
                }

            }
                              );            

            // The listeners are set before Start so they are attached when the hub begins.
            NotificationHub.SetListener(new NotificationListener_Droid());
            NotificationHub.SetInstallationSavedListener(new NotificationInstallationListener());
            NotificationHub.SetInstallationSaveFailureListener(new NotificationInstallationFailedListener());
            NotificationHub.Start(Application, "<notification-hub-name>", "Endpoint=sb://<notification-hub-namespace>.servicebus.windows.net/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<shared-access-key>");
            CrossCurrentActivity.Current.Init(this, bundle);
            Forms.Init(this, bundle);
            FormsMaps.Init(this, bundle);
            SfPopupLayoutRenderer.Init();
            // Assigned before LoadApplication constructs App.
            CrossViewModelLocator.Instance = new ViewModelLocator();
            SvgImage.Init(this);
            LoadApplication(new App());
        }

        /// <summary>
        /// Scans the services ActivityManager reports, with int.MaxValue as no practical limit. A
        /// service matches if its process equals this package name and its class name ends with the
        /// type's short name; for example, a class name ending in "UploadService" matches
        /// typeof(UploadService).
        /// </summary>
        public bool IsServiceRunning(Context context, Type serviceClass)
        {
            var manager = (ActivityManager)context.GetSystemService(Context.ActivityService);
            foreach (var s in manager.GetRunningServices(int.MaxValue))
            {
                if (s.Process == context.PackageName && s.Service.ClassName.EndsWith(serviceClass.Name))
                    return true;
            }
            return false;
        }
        void LockRotation(Android.Content.Res.Orientation orientation)
        {
            switch (orientation)
            {
                case Android.Content.Res.Orientation.Portrait:
                    RequestedOrientation = ScreenOrientation.Portrait;
                    break;
                case Android.Content.Res.Orientation.Landscape:
                    RequestedOrientation = ScreenOrientation.Landscape;
                    break;
            }
        }

        /// <summary>
        /// Passes permission results to Xamarin.Essentials so its pending permission requests
        /// complete, then to the base activity.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// The toast is awaited before base.OnLowMemory runs.
        /// </summary>
        public override async void OnLowMemory()
        {
            await HudHelper.Instance.Toast("Warning: the application runs out of memory. A memory cleanup action is starting.");
            base.OnLowMemory();
        }
    }
}
