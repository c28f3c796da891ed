namespace LanraVel.Client.Common.ViewModels.UserProfil
{
    using LanraVel.Client.Common.Domain.Manager.Data;
    using LanraVel.Client.Common.Resources;
    using LanraVel.Client.Common.Services.Interfaces;
    using LanraVel.Client.Common.Tools.Helpers;
    using LanraVel.Client.Common.Tools.Messages;
    using static LanraVel.Client.Common.Tools.Messages.Message;
    using LanraVel.Common.Framework.Manager;
    using LanraVel.Common.Model.DataImport;
    using LanraVel.Common.Model.Enums;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;
    using Xamarin.Forms;

    /// <summary>
    /// The import objects
    /// </summary>
    public class ImportObjectsViewModel : BaseViewModel
    {
        private IDeviceService _deviceService;
        private readonly IDialogService _dialogService;
        private List<ImportPackageItemViewModel> _packages;
        private bool _noPackage;
        private ImportPackageModel _selectedPackage;

        /// <summary>
        /// The packages
        /// </summary>
        public List<ImportPackageItemViewModel> Packages
        {
            // The list is only ever replaced as a whole, never mutated in place, so the binding
            // refreshes from the Set notification alone.
            get { return _packages; }
            set { Set(() => Packages, ref _packages, value); }
        }

        /// <summary>
        /// Do packages exists ?
        /// </summary>
        public bool NoPackage
        {
            get => _noPackage;
            set => Set(() => NoPackage, ref _noPackage, value);
        }

        /// <summary>
        /// The import objects model
        /// </summary>
        public ImportObjectsViewModel(IDeviceService deviceService, IDialogService dialogService)
        {
            _deviceService = deviceService;
            _dialogService = dialogService;
        }

        /// <summary>
        /// Load import objects from database
        /// </summary>
        /// <returns></returns>
        public async Task LoadViewModel()
        {
            var packages = new List<ImportPackageItemViewModel>();

            // Each item view model subscribes to package-changed messages and runs a stuck check
            // in its constructor, so a reload repeats both for every package.
            foreach (var package in await ImportPackageManager.Instance.LoadAllAsync(CodeLanguage))
            {
                packages.Add(new ImportPackageItemViewModel(package));
            }

            // Packages is assigned before NoPackage because NoPackage is computed from
            // Packages.Count; an empty load gives an empty list and NoPackage true, never a null
            // list.
            Packages = packages;
            NoPackage = Packages.Count == 0;
        }

        /// <summary>
        /// Starts the import.
        /// </summary>
        /// <param name="importPackageModel">The import package.</param>
        /// <returns></returns>
        public async Task StartImport(ImportPackageModel importPackageModel)
        {
            await DataImportManager.Instance.StartPackageImport(importPackageModel);
        }

        /// <summary>
        /// Retry package import.
        /// </summary>
        /// <param name="package">The package.</param>
        /// <returns></returns>
        public async Task RetryImport(ImportPackageModel package)
        {
            await DataImportManager.Instance.RetryImport(package);
        }

        /// <summary>
        /// Deletes the package.
        /// </summary>
        /// <param name="package">The package.</param>
        public void Delete(ImportPackageModel package)
        {
            // The package is kept in a field because the confirmation callback only receives the
            // yes/no answer; a second Delete before the user answers replaces the target.
            _selectedPackage = package;
            _dialogService.ShowMessageOnMainThread(ResStrings.DeletePackageData_Msg, ResStrings.ConfirmDelete_Ttl, ResStrings.Ok_Btn, ResStrings.Cancel_Btn, DeletePackageConfirmed);
        }

        /// <summary>
        /// Deletes the package confirmed.
        /// </summary>
        /// <param name="response">if set to <c>true</c> [response].</param>
        private async void DeletePackageConfirmed(bool response)
        {
            // This is async void because it is a dialog callback; RunSafe wraps the body so
            // exceptions do not escape onto the caller's context.
            await RunSafe(
                async () =>
                {
                    // Cancel returns before the busy HUD appears, so a declined delete shows
                    // neither the HUD nor the success message.
                    if (!response)
                    {
                        return;
                    }
                    // The busy HUD is disposed when the using block ends, after the delete and the
                    // reload, and before the success display, so the two overlays never show at
                    // once.
                    using (await HudHelper.Instance.GetBusyHud())
                    {
                        // Delete package and data
                        await DataImportManager.Instance.DeletePackage(_selectedPackage);

                        // Reload list
                        await LoadViewModel();
                    }

                    // Success is shown only when both the delete and the reload completed without
                    // throwing.
                    await HudHelper.Instance.DisplaySuccess();
                });
        }

        /// <summary>
        /// The import package item view model
        /// </summary>
        public class ImportPackageItemViewModel : BaseViewModel
        {
            // Configuration Properties
            /// <summary>
            /// The progression message
            /// </summary>
            private string _progressionMessage;

            private double _progress;

            /// <summary>
            /// Gets the form name.
            /// </summary>
            /// <value>
            /// The form name.
            /// </value>
            public string FormName { get; }

            /// <summary>
            /// Gets the meta information.
            /// </summary>
            /// <value>
            /// The meta information.
            /// </value>
            public string MetaInfo => $"v{Package.Version} - {(Package.LastSyncDate > DateTimeOffset.MinValue ? Package.LastSyncDate.DateTime.ToShortDateString() : "")}";

            /// <summary>
            /// Gets the name.
            /// </summary>
            /// <value>
            /// The name.
            /// </value>
            public string PackageName { get; }

            /// <summary>
            /// Gets the items count.
            /// </summary>
            /// <value>
            /// The items count.
            /// </value>
            public string ItemsCount { get; set; }

            /// <summary>
            /// Gets the package.
            /// </summary>
            /// <value>
            /// The package.
            /// </value>
            public ImportPackageModel Package { get; private set; }

            // State properties

            /// <summary>
            /// Gets a value indicating whether this instance is delete visible.
            /// </summary>
            /// <value>
            ///   <c>true</c> if this instance is delete visible; otherwise, <c>false</c>.
            /// </value>
            public bool IsDeleteVisible => Package.IsImported;

            /// <summary>
            /// Gets a value indicating whether this instance is up to date.
            /// </summary>
            /// <value>
            ///   <c>true</c> if this instance is up to date; otherwise, <c>false</c>.
            /// </value>
            public bool IsUpToDate => Package.State == ImportPackageStatus.UpToDate;

            /// <summary>
            /// Gets a value indicating whether this instance is download visible.
            /// </summary>
            /// <value>
            ///   <c>true</c> if this instance is download visible; otherwise, <c>false</c>.
            /// </value>
            public bool IsDownloadVisible => !(Package.IsProcessing || Package.IsInError || Package.State == ImportPackageStatus.UpToDate);

            /// <summary>
            /// Gets a value indicating whether this instance is progress bar visible.
            /// </summary>
            /// <value>
            ///   <c>true</c> if this instance is progress bar visible; otherwise, <c>false</c>.
            /// </value>
            public bool IsProgressBarVisible { get; private set; }

            /// <summary>
            /// Gets or sets the progress.
            /// </summary>
            /// <value>
            /// The progress.
            /// </value>
            public double Progress
            {
                get => _progress;
                set => Set(() => Progress, ref _progress, value);
            }

            /// <summary>
            /// Gets or sets the progression message.
            /// </summary>
            /// <value>
            /// The progression message.
            /// </value>
            public string ProgressionMessage
            {
                get => _progressionMessage;
                set => Set(() => ProgressionMessage, ref _progressionMessage, value);
            }

            /// <summary>
            /// Gets the size of the zip mb.
            /// </summary>
            /// <value>
            /// The size of the zip mb.
            /// </value>
            public long ZipMbSize => Package.ZipSize / 1024 / 1024;

            /// <summary>
            /// Gets a value indicating whether [zip size is visible].
            /// </summary>
            /// <value>
            ///   <c>true</c> if [zip size is visible]; otherwise, <c>false</c>.
            /// </value>
            public bool ZipSizeIsVisible => ZipMbSize > 1;

            /// <summary>
            /// Initializes a new instance of the <see cref="ImportPackageItemViewModel"/> class.
            /// </summary>
            /// <param name="package">The package.</param>
            public ImportPackageItemViewModel(ImportPackageModel package)
            {
                FormName = package.FormDefinition?.GetName(CodeLanguage);
                PackageName = package.Name;
                Package = package;
                ItemsCount = string.Format(ResStrings.ObjectsCount_Lbl, package.ItemsCount);

                // The handler filters on package Id, so every item receives every package message
                // and ignores the ones that are not its own.
                Tools.Messages.MessageHelper.DataImportMessageHelper.RegisterImportPackageChanged(this, OnPackageChanged);

                DataImportManager.Instance.CheckStuck(package);
            }

            /// <summary>
            /// Called when [package changed].
            /// </summary>
            /// <param name="message">The message.</param>
            private void OnPackageChanged(ImportPackageMessage message)
            {
                if (message.Package.Id != Package.Id)
                {
                    return;
                }

                // The message's package instance replaces the current one, so all computed
                // properties read from the latest state after this line.
                Package = message.Package;

                // Progress keeps its last value when the message has none; only the bar's
                // visibility follows HasValue.
                if (message.ImportProgress.HasValue)
                {
                    Progress = message.ImportProgress.Value;
                }

                // IsProgressBarVisible and the computed properties have no Set notification, so
                // the handler raises them by hand below; any new state property needs its own
                // raise here.
                IsProgressBarVisible = message.ImportProgress.HasValue;
                ProgressionMessage = message.ProgressionMessage;

                PropertyChangedHandler?.Invoke(this, new PropertyChangedEventArgs(nameof(Package)));
                PropertyChangedHandler?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDownloadVisible)));
                PropertyChangedHandler?.Invoke(this, new PropertyChangedEventArgs(nameof(IsProgressBarVisible)));
                PropertyChangedHandler?.Invoke(this, new PropertyChangedEventArgs(nameof(ZipMbSize)));
                PropertyChangedHandler?.Invoke(this, new PropertyChangedEventArgs(nameof(IsUpToDate)));
                PropertyChangedHandler?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDeleteVisible)));
                PropertyChangedHandler?.Invoke(this, new PropertyChangedEventArgs(nameof(MetaInfo)));
                PropertyChangedHandler?.Invoke(this, new PropertyChangedEventArgs(nameof(ZipSizeIsVisible)));
            }
        }
    }
}
