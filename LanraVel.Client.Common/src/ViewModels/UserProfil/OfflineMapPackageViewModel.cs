namespace LanraVel.Client.Common.ViewModels.UserProfil
{
    using Domain.Manager.Files;
    using Services.Interfaces;
    using LanraVel.Client.Common.Resources;
    using LanraVel.Client.Common.Tools.Helpers;
    using LanraVel.Common.Framework.Manager;
    using LanraVel.Common.Model.Enums;
    using LanraVel.Common.Model.Map;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Xamarin.Forms;

    /// <seealso cref="LanraVel.Client.Common.ViewModels.BaseViewModel" />
    public class OfflineMapPackageViewModel : BaseViewModel
    {
        /// <summary>
        /// The bank offline maps materials status changed
        /// </summary>
        private readonly Action<OfflineMapMaterialModel, ChangeState> _statusChanged;

        private bool _isDownloadVisible;
        private bool _isImportProcessing;

        /// <summary>
        /// Gets or sets the title of the title of the map.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets or sets the offline map materials.
        /// </summary>
        public List<OfflineMapMaterialViewModel> MaterialItemsViewModel { get; } = new List<OfflineMapMaterialViewModel>();

        /// <summary>
        /// Gets the total size.
        /// </summary>
        /// <value>
        /// The total size.
        /// </value>
        public long TotalSize => Source.OfflineMapMaterials.Sum(m => m.ZipFileSize) / 1024 / 1024;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is download visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is download visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsDownloadVisible {
            get => _isDownloadVisible;
            set => Set(ref _isDownloadVisible, value);
        }

        /// <summary>
        /// Gets a value indicating whether this instance is any map can be deleted.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is delete visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsDeleteVisible => Source.OfflineMapMaterials.Any(m => m.IsInError || m.DownloadStatus == OfflineMapDownloadStatus.Imported);

        /// <summary>
        /// Gets a value indicating whether [new version available].
        /// </summary>
        /// <value>
        /// <c>true</c> if [new version available]; otherwise, <c>false</c>.
        /// </value>
        public bool IsNewVersionAvailable => Source.OfflineMapMaterials.Any(m => m.DownloadStatus == OfflineMapDownloadStatus.NewVersion);

        /// <summary>
        /// Gets a value indicating whether this instance is up to date.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is up to date; otherwise, <c>false</c>.
        /// </value>
        public bool IsUpToDate => Source.OfflineMapMaterials.All(m => m.DownloadStatus == OfflineMapDownloadStatus.Imported);

        /// <summary>
        /// Gets or sets a value indicating whether this instance is import processing.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is import processing; otherwise, <c>false</c>.
        /// </value>
        public bool IsImportProcessing {
            get => _isImportProcessing;
            set => Set(ref _isImportProcessing, value);
        }

        /// <summary>
        /// Gets or sets the progress.
        /// </summary>
        /// <value>
        /// The progress.
        /// </value>
        public double Progress {
            get => _progress;
            set => Set(ref _progress, value);
        }

        /// <summary>
        /// Gets the download package command.
        /// </summary>
        /// <value>
        /// The download package command.
        /// </value>
        public Command DownloadPackageCommand { get; }

        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        public OfflineMapPackageModel Source { get; set; }

        private double _progress = -1;

        /// <summary>
        /// Initializes a new instance of the <see cref="OfflineMapPackageViewModel"/> class.
        /// </summary>
        /// <param name="mapLayer">The map layer.</param>
        /// <param name="package">The map.</param>
        /// <param name="statusChanged">The status changed.</param>
        public OfflineMapPackageViewModel(MapLayerModel mapLayer, OfflineMapPackageModel package, Action<OfflineMapMaterialModel, ChangeState> statusChanged)
        {
            Name = mapLayer.LayerName + " - " + package.GetName(CodeLanguage);
            Source = package;
            _statusChanged = statusChanged;
            DownloadPackageCommand = new Command(DownloadPackageExecuted);
        }

        /// <summary>
        /// Called when [execute download offline map materials].
        /// </summary>
        private async void DownloadPackageExecuted()
        {
            // Both flags are set before the await so the button hides at once and cannot start the
            // same download twice.
            IsDownloadVisible = false;
            IsImportProcessing = true;
            // async void command handler: exceptions from the download are not observed here.
            await OfflineMapImportManager.Instance.DownloadCompletePackage(Source, _statusChanged);
        }

        /// <summary>
        /// Deletes the map package.
        /// </summary>
        public void DeleteMapPackage()
        {
            // The dialog service is resolved from the container on each call instead of being
            // injected.
            IoCHelper.Instance.GetInstance<IDialogService>().ShowMessageOnMainThread(ResStrings.DeletePackageData_Msg, ResStrings.ConfirmDelete_Ttl, ResStrings.Ok_Btn, ResStrings.Cancel_Btn, DeleteMapMaterialsConfirmed);
        }

        /// <summary>
        /// Deletes the map materials confirmed.
        /// </summary>
        /// <param name="response">if set to <c>true</c> [response].</param>
        private async void DeleteMapMaterialsConfirmed(bool response)
        {
            await RunSafe(
                async () =>
                {
                    if (!response)
                    {
                        return;
                    }

                    using (await HudHelper.Instance.GetBusyHud())
                    {
                        // Materials are deleted one by one in list order; the first failure stops
                        // the loop, and RunSafe handles it, leaving the rest in place.
                        foreach (var mapMaterial in MaterialItemsViewModel)
                        {
                            await mapMaterial.DeleteMapMaterial();
                        }
                    }

                    await HudHelper.Instance.DisplaySuccess();
                });
        }

        /// <summary>
        /// Refreshes the import progress.
        /// </summary>
        public void RefreshImportProgress()
        {
            // DownloadMandatory counts as processing, so after the first-load reset an interrupted
            // package still shows as in progress.
            IsImportProcessing = Source.OfflineMapMaterials.Any(m => m.IsProcessing ||
                                                                     m.DownloadStatus == OfflineMapDownloadStatus.DownloadMandatory);

            if (IsImportProcessing)
            {
                // Each material's part count is its size divided by 30,000,000, rounded up and at
                // least 1; for example 70,000,000 bytes gives 3 parts and a zero-size material
                // gives 1.
                var parts = 0;
                Source.OfflineMapMaterials.ForEach(om =>
                {
                    // Minimum part per map is 1
                    var nb = (int)Math.Max(om.ZipFileSize / 30000000L, 1);
                    // The fractional remainder is checked in double arithmetic because the long
                    // division above drops it.
                    if (om.ZipFileSize / 30000000d - nb > 0)
                    {
                        nb++;
                    }
                    parts += nb;
                });

                // parts is always at least the material count, so this division is never by zero
                // when the package has materials.
                Progress = (double)Source.OfflineMapMaterials.Sum(m => m.ZipFileDownloadingIndex) / parts;
            }
        }
    }
}
