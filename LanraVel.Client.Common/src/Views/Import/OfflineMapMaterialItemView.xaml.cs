/*
 * Spins a label continuously while the bound offline-map download is started or downloading, and
 * stops it once the status changes to anything else. Each view-model property change re-checks the
 * status, and a cancellation source held in a field marks whether a spin loop is already running.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using LanraVel.Client.Common.ViewModels.UserProfil;
using LanraVel.Common.Model.Enums;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.ComponentModel;

namespace LanraVel.Client.Common.Views.Import
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfflineMapMaterialItemView : ContentView
    {
        OfflineMapMaterialViewModel ViewModel;
        /// <summary>
        /// Non-null exactly while a spin loop is active, so it doubles as the running flag.
        /// </summary>
        CancellationTokenSource _animationCancellation;

        public OfflineMapMaterialItemView(OfflineMapMaterialViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
            BindingContext = ViewModel;

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (ViewModel.Source == null)
                return;

            if (ViewModel.Source.DownloadStatus == OfflineMapDownloadStatus.Started || ViewModel.Source.DownloadStatus == OfflineMapDownloadStatus.Downloading)
            {
                // Repeated property changes during a download must not start a second concurrent
                // loop.
                if (_animationCancellation != null)
                    return;

                _animationCancellation = new CancellationTokenSource();
                // Deliberately not awaited; the loop runs until its token is cancelled.
                RotateElement(LblAnimation, _animationCancellation.Token);
            }
            else
            {
                // The loop checks the token only between turns, so the current 800 ms turn still
                // completes.
                _animationCancellation?.Cancel();
                _animationCancellation = null;
            }
        }

        private async Task RotateElement(VisualElement element, CancellationToken cancellation)
        {
            while (!cancellation.IsCancellationRequested)
            {
                await element.RotateTo(360, 800, Easing.Linear);
                // Snapping back to 0 instantly makes the next RotateTo(360) a full turn again
                // instead of a no-op.
                await element.RotateTo(0, 0, Easing.Linear);
            }
        }
    }
}
