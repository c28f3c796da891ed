namespace LanraVel.Client.Common.ViewModels.UserProfil
{
    using Domain.Manager.Files;
    using LanraVel.Client.Common.Tools.Helpers;
    using LanraVel.Common.Framework.Manager;
    using LanraVel.Common.Model.Enums;
    using LanraVel.Common.Model.Map;
    using System;
    using System.Threading.Tasks;
    using Xamarin.Forms;

    /// <summary>
    /// Holds one map material of a package; status callbacks go to the owner through
    /// _statusChanged.
    /// </summary>
    public class OfflineMapMaterialViewModel : BaseViewModel
    {
        /// <summary>
        /// The bank offline maps materials status changed
        /// </summary>
        private readonly Action<OfflineMapMaterialModel, ChangeState> _statusChanged;

        private string _name;
        private OfflineMapMaterialModel _source;
        private bool _isProgressBarVisible;

        /// <summary>
        /// Gets or sets the title of the title of the map.
        /// </summary>
        /// <value>The title of the map.</value>
        public string Name {
            get { return _name; }
            set { Set(ref _name, value); }
        }

        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        /// <value>
        /// The source.
        /// </value>
        public OfflineMapMaterialModel Source {
            get { return _source; }
            set { Set(ref _source, value); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is up to date.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is up to date; otherwise, <c>false</c>.
        /// </value>
        public bool IsUpToDate => Source.DownloadStatus == OfflineMapDownloadStatus.Imported;

        /// <summary>
        /// Gets a value indicating whether this instance is download visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is download visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsDownloadVisible => !Source.IsProcessing && !Source.IsInError && !(Source.DownloadStatus == OfflineMapDownloadStatus.Imported);

        /// <summary>
        /// Gets or sets a value indicating whether this instance is progress bar visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is progress bar visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsProgressBarVisible {
            get => _isProgressBarVisible;
            set => Set(ref _isProgressBarVisible, value);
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
        /// Gets the size of the zip MB.
        /// </summary>
        /// <value>
        /// The size of the zip MB.
        /// </value>
        public long ZipMbSize => Source.ZipFileSize / 1024 / 1024;

        /// <summary>
        /// Gets a value indicating whether this instance is size greater zero mb.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is size greater zero mb; otherwise, <c>false</c>.
        /// </value>
        public bool IsSizeGreaterZeroMb => ZipMbSize > 0;

        /// <summary>
        /// Gets the package.
        /// </summary>
        /// <value>
        /// The package.
        /// </value>
        public OfflineMapPackageModel Package { get; private set; }

        /// <summary>
        /// Gets the download map material command.
        /// </summary>
        /// <value>
        /// The download map material command.
        /// </value>
        // Commands
        public Command DownloadMapMaterialCommand { get; private set; }

        /// <summary>
        /// -1 marks progress that has not yet been computed; it changes only once a downloading
        /// material has at least one part.
        /// </summary>
        private double _progress = -1;

        /// <summary>
        /// Initializes a new instance of the <see cref="OfflineMapMaterialViewModel"/> class.
        /// </summary>
        /// <param name="package">The package.</param>
        /// <param name="material">The material.</param>
        /// <param name="statusChanged">The status changed.</param>
        public OfflineMapMaterialViewModel(OfflineMapPackageModel package, OfflineMapMaterialModel material, Action<OfflineMapMaterialModel, ChangeState> statusChanged)
        {
            Source = material;
            Package = package;
            Name = material.Name;
            DownloadMapMaterialCommand = new Command(OnDownloadMapMaterialExecuted);
            _statusChanged = statusChanged;
        }

        /// <summary>
        /// Called when [download map material executed].
        /// </summary>
        private void OnDownloadMapMaterialExecuted()
        {
            OfflineMapImportManager.Instance.DownloadMapMaterial(Package,
                                                    Source,
                                                    _statusChanged);
        }

        /// <summary>
        /// Deletes the map material.
        /// </summary>
        /// <returns></returns>
        public async Task DeleteMapMaterial()
        {
            // The material is removed by its Z value, not by the model instance.
            await OfflineMapImportManager.Instance.DeleteMapMaterial(Package, Source.Z, _statusChanged);
        }

        /// <summary>
        /// Refreshes the import progress.
        /// </summary>
        public void RefreshImportProgress()
        {
            RaisePropertyChanged(() => IsUpToDate);
            // A zero part count keeps the bar hidden, which also prevents a division by zero
            // below.
            IsProgressBarVisible = Source.DownloadStatus == OfflineMapDownloadStatus.Downloading && Source.ZipFileDownloadParts > 0;

            if (IsProgressBarVisible)
            {
                // The cast forces floating-point division, for example index 3 of 12 parts gives
                // 0.25.
                Progress = (double)Source.ZipFileDownloadingIndex / Source.ZipFileDownloadParts;
            }
        }
    }
}
