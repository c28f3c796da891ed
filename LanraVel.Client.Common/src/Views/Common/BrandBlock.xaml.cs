/*
 * A reusable view whose logo double-tap sends admin users to the unit admin page through the app
 * shell; the tap does nothing for other users.
 */
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Common;
using LanraVel.Common.Framework.Manager;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Common
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BrandBlock : ContentView
    {
        public BrandBlock()
        {
            InitializeComponent();
        }

        private async void LogoDoubleTapped(object sender, EventArgs e)
        {
            if (UserManager.Instance.MyUser.IsAdmin)
            {
                // The leading "//" makes this an absolute Shell route, which replaces the
                // navigation stack.
                await NavigationManager.Shell.GoToAsync($"//{NavigationPages.UnitAdminPage}");
                // The flyout closes only after navigation completes.
                NavigationManager.Shell.FlyoutIsPresented = false;
            }
        }
    }
}
