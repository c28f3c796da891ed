/*
 * Code-behind for a contact page: it binds the page to the shared register view model, forwards
 * the send button to it, and opens the dialer or a maps app through platform URIs.
 */
using System;
using System.Net;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Common.ViewModels.About;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.About
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactPage
    {
        public RegisterViewModel ViewModel => CrossViewModelLocator.Instance.RegisterViewModel;

        public ContactPage()
        {
            InitializeComponent();
            // Set after InitializeComponent so the XAML bindings resolve against the view model
            // taken from the locator.
            BindingContext = ViewModel;
        }

        /// <summary>
        /// Event handlers must return void, so this is async void; awaiting keeps the UI thread
        /// free while SendMessage runs.
        /// </summary>
        async void OnSendMessageClicked(object sender, EventArgs e)
        {
            await ViewModel.SendMessage();
        }

        private void CallClicked(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri("tel:0041615550100"));
        }

        private void NavigateToClicked(object sender, EventArgs e)
        {
            string location = "46.000000,8.000000";
            // Only iOS and Android are handled; on any other platform the tap does nothing.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    Device.OpenUri(new Uri("http://maps.apple.com/?q=" + WebUtility.UrlEncode(location)));
                    break;
                case Device.Android:
                    // The geo URI uses a 0,0 centre and puts the URL-encoded location in q.
                    Device.OpenUri(new Uri("geo:0,0?q=" + WebUtility.UrlEncode(location)));
                    break;
            }
        }
    }
}
