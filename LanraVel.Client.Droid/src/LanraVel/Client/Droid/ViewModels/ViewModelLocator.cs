/*
 * Maps each platform service interface to its Android class in IoCHelper.Instance. There is one
 * Register call per interface, each passing the same false flag.
 */
using LanraVel.Client.Common.Services;
using LanraVel.Client.Common.Services.Interfaces;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Droid.Services;

namespace LanraVel.Client.Droid.ViewModels
{
    /// <summary>
    /// Registers the Android implementations of the platform services; InitAsync calls this before
    /// the shared services and view models are registered.
    /// </summary>
    public class ViewModelLocator : CrossViewModelLocator
    {
        protected override void InitPlatformSpecific()
        {
            IoCHelper.Instance.Register<IDatabaseService, DatabaseService>(false);
            IoCHelper.Instance.Register<IDeviceService, DeviceService_Droid>(false);
            IoCHelper.Instance.Register<IDialogService, DialogService_Droid>(false);
            IoCHelper.Instance.Register<IHudService, HudService_Droid>(false);
            // SoundPlayerService_Droid creates its own SoundRecorderService_Droid. Its recording
            // state is therefore separate from the ISoundRecorderService instance registered next.
            IoCHelper.Instance.Register<ISoundPlayerService, SoundPlayerService_Droid>(false);
            IoCHelper.Instance.Register<ISoundRecorderService, SoundRecorderService_Droid>(false);
            IoCHelper.Instance.Register<IPushNotificationService, PushNotificationService_Droid>(false);
            IoCHelper.Instance.Register<IImageService, ImageService_Droid>(false);
        }
    }
}
