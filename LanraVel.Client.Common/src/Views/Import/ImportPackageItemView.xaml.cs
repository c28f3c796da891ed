/*
 * Shows one import package and animates a processing indicator while that package is being
 * imported. The constructor subscribes to package-changed messages, and each message is checked
 * against the package of the bound view model. A processing message starts an endless rotation of
 * LblAnimation under a fresh cancellation source, and any other message cancels it. The buttons
 * pass the bound package to the shared import view model.
 */
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Tools.Messages;
using static LanraVel.Client.Common.Tools.Messages.Message;
using LanraVel.Client.Common.ViewModels;
using static LanraVel.Client.Common.ViewModels.UserProfil.ImportObjectsViewModel;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Import
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImportPackageItemView : ContentView
    {
        /// <summary>
        /// Null when the binding context is not an ImportPackageItemViewModel.
        /// </summary>
        private ImportPackageItemViewModel _packageVm => this.BindingContext as ImportPackageItemViewModel;

        /// <summary>
        /// Non-null only while a rotation loop is running, so it also serves as the "animating"
        /// flag.
        /// </summary>
        private CancellationTokenSource _animationCancellation;

        public ImportPackageItemView()
        {
            InitializeComponent();

            MessageHelper.DataImportMessageHelper.RegisterImportPackageChanged(this, OnPackageChanged);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        private void OnPackageChanged(ImportPackageMessage impMessage)
        {
            // Messages can arrive before a binding context is assigned.
            if (_packageVm == null)
            {
                return;
            }

            // Messages cover every package, so ones for other packages are ignored.
            if (impMessage.Package.Id != _packageVm.Package.Id)
            {
                return;
            }

            if (impMessage.Package.IsProcessing)
            {
                // Keeps repeated processing messages from starting a second loop.
                if (_animationCancellation != null)
                {
                    return;
                }

                _animationCancellation = new CancellationTokenSource();


                RotateElement(LblAnimation, _animationCancellation.Token);
            }
            else
            {
                // The loop only checks the token between turns, so the current turn finishes
                // before it stops.
                _animationCancellation?.Cancel();
                _animationCancellation = null;
            }
        }

        private async void DownloadClicked(object sender, EventArgs e)
        {
            await CrossViewModelLocator.Instance.ImportObjectsViewModel.StartImport(_packageVm.Package);
        }

        private async void ResetDownloadClicked(object sender, EventArgs e)
        {
            await CrossViewModelLocator.Instance.ImportObjectsViewModel.RetryImport(_packageVm.Package);
        }

        private void DeletePackageClicked(object sender, EventArgs e)
        {
            CrossViewModelLocator.Instance.ImportObjectsViewModel.Delete(_packageVm.Package);
        }

        private async Task RotateElement(VisualElement element, CancellationToken cancellation)
        {
            while (!cancellation.IsCancellationRequested)
            {
                await element.RotateTo(360, 800, Easing.Linear);
                // Snapping back to 0 with no duration lets the next RotateTo(360) spin a full turn
                // again.
                await element.RotateTo(0, 0, Easing.Linear);
            }
        }
    }
}
