using Android.Views;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Client.Droid.Services;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Dependency(typeof(Environment_Droid))]

namespace LanraVel.Client.Droid.Services
{
    /// <summary>
    /// Colours the status bar of the current activity; the dark tint asks for dark icons.
    /// </summary>
    public class Environment_Droid : IEnvironment
    {
        public void SetStatusBarColor(Color color, bool darkStatusBarTint)
        {
            var window = CrossCurrentActivity.Current.Activity.Window;
            window.SetStatusBarColor(color.ToAndroid());
            window.DecorView.SystemUiVisibility = darkStatusBarTint ? (StatusBarVisibility)SystemUiFlags.LightStatusBar : StatusBarVisibility.Visible;
        }
    }
}
