/*
 * Shows the offline map packages from a shared view model and rebuilds the list of package item
 * views whenever the view model reports a new package collection. On Android, appearing and each
 * status change also swap the page's scroll container for a fresh one holding the same main stack.
 * The scroll position is carried over. A shared flag keeps these swaps from overlapping.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.ViewModels.UserProfil;
using System.ComponentModel;

namespace LanraVel.Client.Common.Views.Import
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfflineMapsPage : ContentPage
    {
        public OfflineMapsViewModel ViewModel { get; private set; }       
        /// <summary>
        /// True while a scroll-container swap is running; later calls during that time return
        /// without doing anything.
        /// </summary>
        private bool _isPerforminAndroidRefreshWorkaround;

        public OfflineMapsPage()
        {     
            InitializeComponent();
            ViewModel = CrossViewModelLocator.Instance.OfflineMapsViewModel;

            BindingContext = ViewModel;
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            ViewModel.StatusChanged += ViewModel_StatusChanged;            
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == nameof(OfflineMapsViewModel.OfflinePackages))
            {
                // Clearing first makes each change replace the list rather than append to it;
                // three packages yield six children, each item preceded by an empty spacer label.
                OfflinePackagesStack.Children.Clear();
                foreach (var item in ViewModel.OfflinePackages)
                {
                    OfflinePackagesStack.Children.Add(new Label { Margin = 5});
                    OfflinePackagesStack.Children.Add(new OfflineMapPackageItemView(item));
                }
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            ViewModel.LoadViewModel();
            if(Device.RuntimePlatform == Device.Android){
                await AndroidRefreshWorkaround();
            }
        }

        private async void ViewModel_StatusChanged(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                await AndroidRefreshWorkaround();
            }
        }

        private async Task AndroidRefreshWorkaround()
        {
            if (!_isPerforminAndroidRefreshWorkaround)
            {
                try
                {
                    _isPerforminAndroidRefreshWorkaround = true;
                    
                    // The cast assumes the page content is a ScrollView and throws otherwise.
                    var currentMainScroll = (ScrollView)Content;
                    var scrollXPosition = currentMainScroll.ScrollX;
                    var scrollYPosition = currentMainScroll.ScrollY;

                    // MainStack is detached from the old scroll view before being placed in the
                    // new one.
                    currentMainScroll.Content = null;
                    Content = null;

                    var newMainScroll = new ScrollView();
                    newMainScroll.Content = MainStack;
                    Content = newMainScroll;

                    // Yielding lets the new container be set before the saved offsets are restored
                    // without animation.
                    await Task.Yield();
                    await newMainScroll.ScrollToAsync(scrollXPosition, scrollYPosition, animated: false);
                }
                finally
                {
                    // Runs even when the cast or scroll throws, so later swaps are not blocked.
                    _isPerforminAndroidRefreshWorkaround = false;
                }
            }
        }

        private async void ContactUsClicked(object sender, EventArgs e)
        {
            await NavigationManager.GoToAsync("//" + NavigationPages.ContactPage, animated: true);
        }
    }
}
