/*
 * Holds app-wide UI state (environment title and bar colour, connectivity flags, sync badge
 * counts) and drives startup, sleep and resume. InitViewModel runs the boot sequence in a fixed
 * order: message listener, local cache start, waiting for the database, stored-data migration,
 * user manager, environment info, map and form-definition loading, menu, then connectivity checks.
 * Badge counts arrive as messages registered in the constructor and land in the count properties,
 * where the two data counts keep DataSyncCount equal to their sum. OnSleep shuts the local store
 * down, and OnResume re-checks connectivity only after a pause longer than 20 seconds.
 */
using System;
using System.Threading.Tasks;
using LanraVel.Client.Common.Domain;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Domain.Manager.FormDefinition;
using LanraVel.Client.Common.Models.Common;
using LanraVel.Client.Common.Repositories.Interfaces;
using LanraVel.Client.Common.Services;
using LanraVel.Client.Common.Services.Interfaces;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Client.Common.Tools.Messages;
using static LanraVel.Client.Common.Tools.Messages.Message;
using static LanraVel.Client.Common.Tools.Messages.MessageHelper;
using LanraVel.Client.Common.Views.Form.Coordinator;
using LanraVel.Client.Common.Views.Form.Factory;
using LanraVel.Common;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Model.FormDefinition;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.Map;
using LanraVel.Common.Model.User;
using LanraVel.Common.Tools;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LanraVel.Client.Common.ViewModels;

public class ApplicationViewModel : BaseViewModel
{
    private readonly IFileAccessService _fileAccessService;
    private readonly IDatabaseService _databaseService;
    
    private string _appTitle;
    private Color _appBarColor;
    /// <summary>
    /// Both connectivity flags start true, so the UI shows the app as online until a connectivity
    /// check says otherwise.
    /// </summary>
    private bool _isOnline = true;
    private bool _isRemoteReachable = true;
    private int _dataUploadCount;
    private int _dataDownloadCount;
    private int _dataSyncCount;
    private int _fileUploadCount;
    private int _fileDownloadCount;
    
    /// <summary>
    /// Set only while CheckVersionMigration is applying migration steps; a second call during that
    /// time returns at once without writing the stored version.
    /// </summary>
    private bool _isProcessing;
    /// <summary>
    /// Starts at DateTime.MinValue, so an OnResume that comes before any OnSleep always passes the
    /// 20-second check.
    /// </summary>
    private DateTime _sleepDate;
    /// <summary>
    /// Tracks only whether the connectivity event handler has been attached; it is separate from
    /// the public IsInitialized, which marks the end of InitViewModel.
    /// </summary>
    private bool _isInitialized;

    public static string MediaDirectoryPath { get; private set; }
    public bool IsOnline
    {
        get => _isOnline;
        set => Set(ref _isOnline, value);
    }
    public bool IsRemoteReachable
    {
        get => _isRemoteReachable;
        set => Set(ref _isRemoteReachable, value);
    }
    public string AppTitle
    {
        get => _appTitle;
        set => Set(ref _appTitle, value);
    }
    public Color AppBarColor
    {
        get => _appBarColor;
        set => Set(ref _appBarColor, value);
    }

    public bool IsInitialized { get; private set; }

    /// <summary>
    /// Setting either data count also recomputes DataSyncCount from the other backing field, e.g.
    /// upload 3 with download 2 gives 5.
    /// </summary>
    public int DataUploadCount
    {
        get => _dataUploadCount;
        set
        {
            Set(ref _dataUploadCount, value);
            DataSyncCount = _dataDownloadCount + value;
        }
    }
    public int DataDownloadCount
    {
        get => _dataDownloadCount;
        set
        {
            Set(ref _dataDownloadCount, value);
            DataSyncCount = _dataUploadCount + value;
        }
    }
    public int DataSyncCount
    {
        get => _dataSyncCount;
        set => Set(ref _dataSyncCount, value);
    }
    public int FileUploadCount
    {
        get => _fileUploadCount;
        set => Set(ref _fileUploadCount, value);
    }
    public int FileDownloadCount
    {
        get => _fileDownloadCount;
        set => Set(ref _fileDownloadCount, value);
    }

    public ApplicationViewModel(IFileAccessService fileAccessService, IDatabaseService databaseService)
    {
        _fileAccessService = fileAccessService;
        _databaseService = databaseService;

        // These are static, so each construction overwrites the media path for every consumer of
        // these three types.
        MediaDirectoryPath = fileAccessService.MediaDirectoryPath;
        SelvedexObjectModel.MediaDirectoryPath = fileAccessService.MediaDirectoryPath;
        SelvedexObjectSummary.MediaDirectoryPath = fileAccessService.MediaDirectoryPath;
        
        // Records this launch so that VersionTracking.IsFirstLaunchEver, read later in
        // CheckVersionMigration, reflects it.
        VersionTracking.Track();
        
        FormDataMessageHelper.RegisterOpenSelvedexObject(this, OnOpenSelvedexObject);
        ApplicationMessageHelper.RegisterBadgeDataSyncCounter(this, UpdateBadgeCounter);
    }
    
    public async Task InitViewModel()
    {
        // Started before the guarded block so dialog messages raised during startup have a
        // listener.
        DialogMessageListener.Instance.StartListening();
            
        await TaskHelper.RunSafe(async () =>
        {
            // Start the data base file manager to manage all sqlite file database
            Akavache.Registrations.Start("selvedex");
            
            // Clears any token held from an earlier session before the user manager is
            // initialised.
            ApiService.CurrentToken = null;
            // Wait database initialization
            while (!_databaseService.IsInitialized)
                await Task.Delay(100);

            // Runs after the database is ready and before UserManager initialises, so the user
            // manager reads already-migrated device data.
            await CheckVersionMigration();
            
            // Create the user manager
            await UserManager.Instance.Initialize();
            // Wait User manager initialization
            while (!UserManager.Instance.IsInitialized)
                await Task.Delay(100);
        });
        
        // Placed after the user manager wait because it updates other view models and the theme.
        SetEnvironmentInfo();

        // AppCenter manager start in background (do not await)
        Task.Factory.StartNew(AppCenterManager.Instance.Start).Forget();

        // Loading the map, the form-definition caches and the menu happens only after the guarded
        // startup block has finished, and IsInitialized turns true before the first connectivity
        // check.
        CrossViewModelLocator.Instance.MapViewModel.LoadViewModel();
        
        await FormDefinitionCacheManager.Instance.LoadFormDefinitionCaches();
        
        await CrossViewModelLocator.Instance.AppShellViewModel.LoadMenuAsync();

        IsInitialized = true;
        
        await InitConnectivityChecker();
    }

    /// <summary>
    /// Maps the API environment name to a title and bar colour; any name outside the four listed
    /// falls to the default, e.g. "Local" gives a title ending in "- Dev (Local)". The result is
    /// then pushed to the map view model, the settings flags and the theme.
    /// </summary>
    public void SetEnvironmentInfo()
    {
        switch (ApiService.Environment.EnvironmentName)
        {
            case "Prod":
                AppTitle = "Selvedex";
                AppBarColor = SelvedexColors.ProductionColor;
                break;
            case "Staging":
                AppTitle = "Selvedex - Staging";
                AppBarColor = SelvedexColors.StagingColor;
                break;
            case "Training":
                AppTitle = "Selvedex - Training";
                AppBarColor = SelvedexColors.TrainingColor;
                break;
            case "Testing":
                AppTitle = "Selvedex - Testing";
                AppBarColor = SelvedexColors.TestingColor;
                break;
            default:
                AppTitle = $"Selvedex - Dev ({ApiService.Environment.EnvironmentName})";
                AppBarColor = SelvedexColors.DevelopmentColor;
                break;
        }

        // Update title and info text
        CrossViewModelLocator.Instance.MapViewModel.Title = AppTitle;
        CrossViewModelLocator.Instance.SettingsViewModel.UpdateEnvFlags();

        ThemeManager.SetTheme();
    }

    /// <summary>
    /// Applies one-time changes to stored data when the stored LastVersion differs from
    /// Constants.DataVersion, then writes the current version. Steps are cumulative: a stored 2189
    /// runs both steps, 2190 runs only the map-layer step. On a first-ever launch no step runs, but
    /// the version is still written.
    /// </summary>
    private async Task CheckVersionMigration()
    {
        if (_isProcessing)
            return;

        var lastVersion = await LocalStoreHandler.Instance.GetObject<int>(nameof(DataTimeStampStorage.LastVersion));

        if (lastVersion != Constants.DataVersion)
        {
            if (!VersionTracking.IsFirstLaunchEver)
            {
                _isProcessing = true;

                if (lastVersion < 2190)
                {
                    var formDefinitions = await LocalStoreHandler.Instance.GetAllObjects<FormDefinitionModel>();
                    foreach (var formDefinition in formDefinitions)
                    {
                        // Setting the version to -1 on every stored form definition marks each one
                        // as outdated compared with any real version.
                        formDefinition.Version = -1;
                        await LocalStoreHandler.Instance.PutObject(formDefinition);
                    }
                }

                if (lastVersion < 2191)
                {
                    var myDevice = await LocalStoreHandler.Instance.GetObject<DeviceModel>("MyDevice");
                    if (myDevice != null)
                    {
                        // Moves the single offline package of each layer into its package list and
                        // clears the single field, so the data survives in the list form.
                        foreach (MapLayerModel mapLayer in myDevice.MapLayers)
                        {
                            if (mapLayer.OfflineMapPackageModel != null)
                            {
                                mapLayer.OfflineMapPackagesModel.Add(mapLayer.OfflineMapPackageModel);
                                mapLayer.OfflineMapPackageModel = null;
                            }
                        }

                        await LocalStoreHandler.Instance.PutObject("MyDevice", myDevice);
                    }
                }

                _isProcessing = false;
            }

            // Written whether or not migration steps ran, so the check passes on the next start.
            await LocalStoreHandler.Instance.PutObject(nameof(DataTimeStampStorage.LastVersion), Constants.DataVersion);
        }
    }

    /// <summary>
    /// Removes app files first, then clears and recreates the database.
    /// </summary>
    public async Task Reset()
    {
        _fileAccessService.RemoveAppFiles();
        await _databaseService.ClearDatabase();
        await _databaseService.CreateDatabaseAsync(true);
    }

    public async Task OnSleep()
    {
        _sleepDate = DateTime.Now;
        // The map saves its extent on this message, while the store is still open.
        ApplicationMessageHelper.SendApplicationSleep();
        // The local store is shut down only after the sleep message and the form coordinator step
        // have run.
        await FormCoordinator.Instance.PrepareToSleep();   
        await LocalStoreHandler.Instance.Shutdown();
    }

    public async Task OnResume()
    {
        // Skips the check when the app slept for 20 seconds or less, e.g. sleeping at 10:00:00 and
        // resuming at 10:00:15 returns, while resuming at 10:00:30 re-checks.
        if (_sleepDate > DateTime.Now.AddSeconds(-20))
            return;
        
        await InitConnectivityChecker();
    }

    private async Task InitConnectivityChecker()
    {
        // Attaches the connectivity handler only once, however many times this runs, and then
        // checks connectivity now on every call.
        if (!_isInitialized)
        {
            Connectivity.ConnectivityChanged += async (s, e) =>
            {
                await ApplicationManager.Instance.CheckConnectivity();
            };
            _isInitialized = true;
        }
        await ApplicationManager.Instance.CheckConnectivity();
    }

    /// <summary>
    /// Message handler for opening an object by id; the busy HUD is disposed on every exit,
    /// including when no form page is created and no navigation happens.
    /// </summary>
    public async void OnOpenSelvedexObject(Guid obsObjId)
    {
        await TaskHelper.ReentryBlocker("openObject",  async () =>
        {
            using (await HudHelper.Instance.GetBusyHud())
            {
                var newPage = await FormFactory.Instance.CreateFormPage(obsObjId, false);
                if (newPage == null)
                    return;

                await NavigationManager.NavigateToFormPage(newPage);
            }
        });
    }

    /// <summary>
    /// Routes each badge message to the count matching its sync type; other types are ignored, and
    /// the two data types also refresh DataSyncCount through their setters.
    /// </summary>
    private void UpdateBadgeCounter(BadgeCounterMessage o)
    {
        switch (o.SyncType)
        {
            case SyncBadgeType.DataUpload:
                DataUploadCount = o.Count;
                break;
            case SyncBadgeType.FileUpload:
                FileUploadCount = o.Count;
                break;
            case SyncBadgeType.FileDownload:
                FileDownloadCount = o.Count;
                break;
            case SyncBadgeType.DataDownload:
                DataDownloadCount = o.Count;
                break;
        }
    }
}
