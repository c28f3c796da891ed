/*
 * Shows the registration page, bound to a register view model taken from a shared locator. While
 * the page is visible, it listens for a device-authenticated message and then navigates to the map
 * page. The register and update buttons call the same view-model method.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Common.ViewModels.About;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Tools.Messages;
using System;

namespace LanraVel.Client.Common.Views.UserProfile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterPage : ContentPage
    {
        public RegisterViewModel ViewModel => CrossViewModelLocator.Instance.RegisterViewModel;
        public RegisterPage()
        {
            InitializeComponent();
            BindingContext = ViewModel;
        }
        async void OnDeviceAuthenticated(object obj)
        {
            await NavigationManager.GoToAsync($"//{NavigationPages.MapPage}");
        }
        protected override void OnAppearing()
        {
            // Subscribing on appearing and unsubscribing on disappearing keeps the authentication
            // handler live only while the page is shown.
            MessageHelper.ApplicationMessageHelper.RegisterDeviceAuthenticated(this, OnDeviceAuthenticated);
            base.OnAppearing();
            ViewModel.InitViewModel();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessageHelper.Unregister(this);
        }
        async void OnRegisterClicked(object sender, EventArgs e)
        {
            await ViewModel.RegisterOrUpdate();
        }
        /// <summary>
        /// Shares RegisterOrUpdate with the register button, so the view model decides which action
        /// runs.
        /// </summary>
        async void OnUpdateUserClicked(object sender, EventArgs e)
        {
            await ViewModel.RegisterOrUpdate();
        }
        async void OnCloseClicked(object sender, EventArgs e)
        {
            // With no modal on the stack there is nothing to pop, so the page routes to the map
            // instead.
            if (Navigation.ModalStack.Count == 0)
            {
                await NavigationManager.GoToAsync($"//{NavigationPages.MapPage}");
                return;
            }
            await Navigation.PopModalAsync();

        }
        async void OnDetachClicked(object sender, EventArgs e)
        {
            await ViewModel.DetachDevice();
        }
    }
}
