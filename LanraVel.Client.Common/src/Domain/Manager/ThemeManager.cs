/*
 * Forces the dark app theme and applies the view model's app bar color to the Shell background,
 * flyout, "MainBackgroundColor" resource and, when an IEnvironment service is registered, the
 * status bar. Requires Shell.Current to exist.
 */
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Client.Common.Views;
using LanraVel.Client.Common.Views.Form;
using LanraVel.Client.Common.Views.Map;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LanraVel.Client.Common.Domain.Manager
{
    public static class ThemeManager
    {
        public static void SetTheme()
        {
            App.Current.UserAppTheme = OSAppTheme.Dark;
            Shell.Current.BackgroundColor = App.ViewModel.AppBarColor;
            Shell.Current.FlyoutBackgroundColor = Shell.Current.BackgroundColor;
            Shell.Current.Resources["MainBackgroundColor"] = App.ViewModel.AppBarColor;
            DependencyService.Get<Tools.Helpers.IEnvironment>()?.SetStatusBarColor(App.ViewModel.AppBarColor, false);
        }
    }
}
