/*
 * Shows one offline map package: it binds itself to the package view model and adds one child view
 * per material view model. It listens for any property change on that view model and spins a label
 * while an import is processing, stopping the spin when processing ends. The delete button passes
 * straight to the view model.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.ViewModels.UserProfil;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Import
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfflineMapPackageItemView : ContentView
    {
        /// <summary>
        /// Non-null only while a rotation loop runs, so repeated change events cannot start a
        /// second loop.
        /// </summary>
        private CancellationTokenSource _animationCancellation;

        public OfflineMapPackageViewModel ViewModel { get; private set; }

        public OfflineMapPackageItemView(OfflineMapPackageViewModel package)
        {
            InitializeComponent();
            ViewModel = package;
            BindingContext = ViewModel;

            foreach (var materialViewModel in package.MaterialItemsViewModel)
            {
                OfflineMapMaterialItemsStack.Children.Add(new OfflineMapMaterialItemView(materialViewModel)
                {
                    Margin = 0,
                    Padding = 0
                });
            }

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        void DeleteMapPackageClicked(Object sender, EventArgs e)
        {
            ViewModel.DeleteMapPackage();
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Without a source, changes neither start nor stop the animation.
            if (ViewModel.Source == null) return;

            if (ViewModel.IsImportProcessing)
            {
                if (_animationCancellation != null) return;
                _animationCancellation = new CancellationTokenSource();
                // Not awaited: the loop runs on until the token is cancelled.
                RotateElement(LblAnimation, _animationCancellation.Token);
            }
            else
            {
                _animationCancellation?.Cancel();
                _animationCancellation = null;
            }
        }

        async Task RotateElement(VisualElement element, CancellationToken cancellation)
        {
            while (!cancellation.IsCancellationRequested)
            {
                // Each pass turns the element to 360 degrees over 800 ms, then snaps it back to 0
                // at once. Cancellation is only checked between passes, so the current turn
                // finishes first.
                await element.RotateTo(360, 800, Easing.Linear);
                await element.RotateTo(0, 0, Easing.Linear);
            }
        }
    }
}
