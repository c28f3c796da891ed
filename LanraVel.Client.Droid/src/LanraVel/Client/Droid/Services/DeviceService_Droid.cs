using Android.OS;
using Android.Provider;
using LanraVel.Client.Common.Services;
using Plugin.CurrentActivity;

namespace LanraVel.Client.Droid.Services
{
    /// <summary>
    /// The device is told apart by its ANDROID_ID; an emulator is known by its build's generic
    /// fingerprint or model.
    /// </summary>
    public class DeviceService_Droid : CrossDeviceService
    {
        public DeviceService_Droid()
        {
            IsSimulator = Build.Fingerprint.StartsWith("generic") || Build.Model.Contains("Emulator") || Build.Model.Contains("Android SDK built for");
        }

        public override string GetDeviceUniqueIdentifier()
        {
            return Settings.Secure.GetString(CrossCurrentActivity.Current.Activity.ContentResolver, Settings.Secure.AndroidId);
        }
    }
}
