/*
 * Builds the offline map list as a tree: one package view model per layer package, each holding
 * one material view model per map material, with layers sorted by Order and materials by Name.
 * LoadViewModel rebuilds this tree from MyDevice.MapLayers. Every package and material gets
 * OnMapMaterialStatusChanged as its download callback, which refreshes progress or download
 * visibility for the affected package. _previousDownloadStatus keeps each material's last
 * IsDownloadVisible value, so a PropertyChanged for that property raises StatusChanged only when
 * the value actually flips.
 */
namespace LanraVel.Client.Common.ViewModels.UserProfil
{
    using LanraVel.Common.Model.Enums;
    using LanraVel.Common.Model.Map;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Xamarin.Forms;

    /// <seealso cref="LanraVel.Client.Common.ViewModels.BaseViewModel" />
    public class OfflineMapsViewModel : BaseViewModel
    {
        /// <summary>
        /// Occurs when [status changed].
        /// </summary>
        public EventHandler StatusChanged;
        private bool _noOfflineMaps;
        private List<OfflineMapPackageViewModel> _offlinePackages;
        /// <summary>
        /// Maps a material Id to the IsDownloadVisible value last seen. While empty it marks that
        /// no material has been loaded yet. If the device has no materials at all, it stays empty
        /// and the reset pass below runs again on every load.
        /// </summary>
        private IDictionary<Guid, bool> _previousDownloadStatus = new Dictionary<Guid, bool>();

        /// <summary>
        /// Raises the event.
        /// </summary>
        protected virtual void OnStatusChanged()
        {
            StatusChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets or sets a value indicating whether there is any offline map.
        /// </summary>
        /// <value>
        /// <c>true</c> if [no offline maps]; otherwise, <c>false</c>.
        /// </value>
        public bool NoOfflineMaps {
            get => _noOfflineMaps;
            set => Set(ref _noOfflineMaps, value);
        }

        /// <summary>
        /// Gets or sets the offline packages.
        /// </summary>
        /// <value>The offline packages.</value>
        public List<OfflineMapPackageViewModel> OfflinePackages {
            get { return _offlinePackages; }
            set { Set(ref _offlinePackages, value); }
        }

        /// <summary>
        /// Gets the download map material command.
        /// </summary>
        /// <value>
        /// The download map material command.
        /// </value>
        public Command<OfflineMapMaterialModel> DownloadMapMaterialCommand { get; private set; }

        /// <summary>
        /// Loads the view model.
        /// </summary>
        public void LoadViewModel()
        {
            // Runs only while no material has been recorded. Materials still marked Downloading or
            // Importing are turned into DownloadMandatory, so they are offered for download again
            // instead of keeping a transfer state.
            if (!_previousDownloadStatus.Any())
            {
                // First load
                foreach (var lay in MyDevice.MapLayers)
                {
                    if (lay.OfflineMapPackagesModel == null ||
                        lay.OfflineMapPackagesModel.Count == 0)
                    {
                        continue;
                    }

                    foreach (var pack in lay.OfflineMapPackagesModel)
                    {
                        foreach (var mapMaterial in pack.OfflineMapMaterials)
                        {
                            // Clean status
                            if (mapMaterial.DownloadStatus == OfflineMapDownloadStatus.Downloading ||
                                mapMaterial.DownloadStatus == OfflineMapDownloadStatus.Importing)
                            {
                                mapMaterial.DownloadStatus = OfflineMapDownloadStatus.DownloadMandatory;
                            }
                        }
                    }
                }
            }
            // Cleared before the rebuild because the Add below throws on an Id that is already
            // present.
            _previousDownloadStatus.Clear();

            var packages = new List<OfflineMapPackageViewModel>();

            // Layers
            foreach (var lay in MyDevice.MapLayers.OrderBy(w => w.Order))
            {
                var packs = lay.OfflineMapPackagesModel;
                if (packs == null || packs.Count == 0)
                {
                    continue;
                }

                // Packages
                foreach (var pack in packs)
                {
                    // The package and all its materials share this callback, so whole-package and
                    // single-material downloads both report back to the same handler.
                    OfflineMapPackageViewModel storeEntryViewModel = new OfflineMapPackageViewModel(lay, pack, OnMapMaterialStatusChanged);

                    // Maps
                    foreach (var mapMaterial in pack.OfflineMapMaterials.OrderBy(m => m.Name))
                    {
                        OfflineMapMaterialViewModel bankOfflineMapMaterialEntryViewModel = new OfflineMapMaterialViewModel(pack, mapMaterial, OnMapMaterialStatusChanged);

                        // Seeds the baseline that OfflineMapMaterialVM_PropertyChanged compares
                        // against. Two materials with the same Id would make this Add throw.
                        _previousDownloadStatus.Add(bankOfflineMapMaterialEntryViewModel.Source.Id, bankOfflineMapMaterialEntryViewModel.IsDownloadVisible);
                        bankOfflineMapMaterialEntryViewModel.PropertyChanged += OfflineMapMaterialVM_PropertyChanged;
                        storeEntryViewModel.MaterialItemsViewModel.Add(bankOfflineMapMaterialEntryViewModel);
                    }

                    // A package shows its download button when at least one of its materials still
                    // does. With no materials, Any gives false.
                    storeEntryViewModel.IsDownloadVisible = storeEntryViewModel.MaterialItemsViewModel.Any(m => m.IsDownloadVisible);
                    packages.Add(storeEntryViewModel);
                }
            }
            OfflinePackages = packages;
            // The null-conditional comparison gives true for both a null list and an empty one.
            NoOfflineMaps = !(OfflinePackages?.Count > 0);
        }

        /// <summary>
        /// Called when [map material status changed].
        /// </summary>
        /// <param name="mapMaterial">The map material.</param>
        /// <param name="changeState">State of the change.</param>
        private void OnMapMaterialStatusChanged(OfflineMapMaterialModel mapMaterial, ChangeState changeState)
        {
            // On Delete only the package-level download visibility is recomputed, then the list is
            // re-announced and StatusChanged raised. SingleOrDefault lets a package that is no
            // longer listed end the call quietly.
            if (changeState == ChangeState.Delete)
            {
                // Refresh whole collection
                var packVM = OfflinePackages.SingleOrDefault(p => p.Source.Id == mapMaterial.OfflineMapPackageId);
                if (packVM == null)
                {
                    return;
                }

                packVM.IsDownloadVisible = packVM.MaterialItemsViewModel.Any(m => m.IsDownloadVisible);
                RaisePropertyChanged("OfflinePackages");
                OnStatusChanged();
            }
            else
            {
                // Refresh status 
                var currentOfflinePack = OfflinePackages.Single(p => p.Source.Id == mapMaterial.OfflineMapPackageId);
                // The package progress is recomputed before the material's own progress. The
                // Single calls here, unlike the Delete branch, throw if the package or the
                // material is missing or appears twice.
                currentOfflinePack.RefreshImportProgress();

                currentOfflinePack.MaterialItemsViewModel.Single(m => m.Source.Id == mapMaterial.Id).RefreshImportProgress();
            }
        }

        /// <summary>
        /// Offlines the mapMaterial vm property changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OfflineMapMaterialVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(OfflineMapMaterialViewModel.IsDownloadVisible))
            {
                var vm = (OfflineMapMaterialViewModel)sender;
                // The indexer throws for a material that was not registered by the last
                // LoadViewModel. Example: the stored value is true and the material now reports
                // false, so false is stored and StatusChanged fires once; a second false
                // notification changes nothing.
                if (_previousDownloadStatus[vm.Source.Id] != vm.IsDownloadVisible)
                {
                    _previousDownloadStatus[vm.Source.Id] = vm.IsDownloadVisible;
                    OnStatusChanged();
                }
            }
        }
    }
}
