/*
 * Drives the app's link to the server: CheckConnectivity probes the network and the server, and
 * once the server answers it calls StartSync, which checks the user's metadata, connects SignalR
 * and then starts upload, download and resubmission of unsent form data. CheckUserMetadata gates
 * that work: it restores the user, asks the server what changed since the last sync, handles app
 * update requests and refreshes device settings, form definitions, menu and imported data.
 * ResetAppData stops and locks the background tasks, wipes local state except the chosen
 * environment and restarts the view models. Two instance flags keep StartSync and ResetAppData
 * from overlapping with themselves.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using LanraVel.Client.Common.Domain.Manager.Data;
using LanraVel.Client.Common.Domain.Manager.Files;
using LanraVel.Client.Common.Domain.Manager.FormDefinition;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Services;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Client.Common.Tools.Messages;
using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Common.Views.Form.Factory;
using LanraVel.Common;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Model.Common;
using LanraVel.Common.Model.DataImport;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.Metadata;
using LanraVel.Common.Model.User;
using LanraVel.Common.Tools;
using LanraVel.Common.WebApi;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LanraVel.Client.Common.Domain.Manager
{
    public class ApplicationManager : SingletonBase<ApplicationManager>, ISingletonManageable
    {

        /// <summary>
        /// Set only by the StartSync call that begins a sync and cleared in that same call's
        /// finally block, so overlapping calls skip the work.
        /// </summary>
        bool _isStartingSyncing = false;
        /// <summary>
        /// Guards ResetAppData; a second caller polls this flag until the running reset finishes.
        /// </summary>
        bool _isProcessingReset = false;

        public async Task CheckConnectivity()
        {

            var oldOnlineStatus = App.IsOnline;

            App.IsOnline = Connectivity.NetworkAccess == NetworkAccess.Internet;

            // The changed message goes out only when the status flips, not on every probe.
            if (oldOnlineStatus != App.IsOnline)
            {
                MessageHelper.ApplicationMessageHelper.SendIsOnlineChanged(App.IsOnline);
            }

            // Offline means the server counts as unreachable without calling it.
            if (!App.IsOnline)
            {
                App.IsRemoteReachable = false;
                return;
            }

            App.IsRemoteReachable = await CheckServerIsAlive();

            if (App.IsRemoteReachable)
            {
                await StartSync();
            }
            else
            {
                // The retry is not awaited, so this call returns after the delay while the next
                // probe runs on its own; probes repeat every ten seconds until the server answers
                // or the device goes offline.
                await Task.Delay(10000);
                CheckConnectivity().Forget();
            }

        }

        /// <summary>
        /// Uses the anonymous API so the check works before login; any exception yields false, so
        /// callers only ever see reachable or not.
        /// </summary>
        public async Task<bool> CheckServerIsAlive()
        {
            try
            {
                return await ApiService.GetAnonymousFor<IAppApi>().CheckIsAlive();
            }
            catch (Exception)
            {
                return false;
            }
        }

        public async Task SendMessage(string message)
        {
            await ApiService.GetFor<IAppApi>().SendMessageToSupport(new ApiStringRequest
            {
                Content = message
            });
        }

        /// <summary>
        /// Does nothing when the server is unreachable or a sync is already starting, but the
        /// finally block still sends an unauthenticated user to the register page in either case.
        /// </summary>
        public async Task StartSync(bool notifyOnOffline = false)
        {
            var startedHere = false;
            try
            {

                if (App.IsRemoteReachable && !_isStartingSyncing)
                {
                    _isStartingSyncing = startedHere = true;

                    await TaskHelper.RunSafeNet(async () =>
                    {

                        // Runs before the SignalR check, so a user restored or a device record
                        // imported here is already in place when MyDevice.Status is read.
                        var metadataChecked = await CheckUserMetadata();

                        if (SingletonBase<UserManager>.Instance.MyDevice.Status != AuthorizationStatus.NotLinked)
                        {
                            await SingletonBase<SignalRManager>.Instance.Connect();
                        }

                        // Upload, download and resubmission need an authenticated user and checked
                        // metadata (no update asked for, form definitions up to date); returning
                        // here still runs the finally block.
                        if (!SingletonBase<UserManager>.Instance.IsAuthenticated || !metadataChecked)
                            return;


                        // Upload and download are started by message and run wherever those
                        // messages are handled; the resubmission of unsent form data below is
                        // awaited here.
                        MessageHelper.ApplicationMessageHelper.SendStartDataSync();

                        MessageHelper.ApplicationMessageHelper.SendStartUpload();
                        MessageHelper.ApplicationMessageHelper.SendStartDownload();

                        await FormDataManager.Instance.TryToSyncNotSubmitted();
                    }, false, notifyOnOffline);
                }
            }
            finally
            {
                if (!SingletonBase<UserManager>.Instance.IsAuthenticated)
                {
                    // The absolute route replaces the current Shell navigation stack rather than
                    // pushing onto it.
                    await NavigationManager.GoToAsync($"//{NavigationPages.RegisterPage}");
                }

                // Only the call that set the guard clears it, so a skipped call leaves it held.
                if (startedHere)
                    _isStartingSyncing = false;
            }

        }

        /// <summary>
        /// Returns true when the server is unreachable, so being offline counts as checked, and
        /// false when the user can't be restored, the request fails, an update is pending or form
        /// definitions fail to update. awaitData decides whether form data is imported before
        /// returning or left running.
        /// </summary>
        public async Task<bool> CheckUserMetadata(bool awaitData = false)
        {

            if (!App.IsRemoteReachable)
                return true;

            if (!SingletonBase<UserManager>.Instance.IsAuthenticated)
            {
                await SingletonBase<UserManager>.Instance.TryToRestoreUser();

                if (!SingletonBase<UserManager>.Instance.IsAuthenticated)
                {
                    return false;
                }
            }

            // A missing sync date is sent as DateTimeOffset.MinValue, the earliest possible date,
            // as happens after ResetAppData clears it.
            var lastServerSyncDt = await SingletonBase<LocalStoreHandler>.Instance.GetObject<DateTimeOffset?>("LastServerSyncDate");
            var userVersion = SingletonBase<UserManager>.Instance.MyUser.ChangeDateOffset;

            await SingletonBase<FormDataManager>.Instance.GetAllIds();


            // Only ids of packages marked IsImported go into the request.
            var importedPackageIds = (await SingletonBase<LocalStoreHandler>.Instance.GetAllObjects<ImportPackageModel>()).Where(p => p.IsImported)
                .Select(p => p.Id).ToList();

            var lastMobileRequest = new MobileMetadataRequest(lastServerSyncDt ?? DateTimeOffset.MinValue,
                userVersion, importedPackageIds);



            MobileMetadataResponse userMetadata = null;

            // Any non-null result from RunSafeNet counts as failure, and userMetadata is read only
            // after that check.
            if (await TaskHelper.RunSafeNet(async () =>
            {
                userMetadata = await ApiService.GetFor<IUserApi>().GetUserMetadata(lastMobileRequest);
            }) != null)
            {
                return false;
            }

            // A forced update shows a single-button alert and always goes on to the store; a
            // suggested one lets the user pick Later, which returns false without opening the
            // store. The paths that open the store also return false, so no sync work follows this
            // call.
            if (userMetadata.SuggestUpdate || userMetadata.ForceUpdate)
            {
                if (userMetadata.ForceUpdate)
                {
                    await DialogHelper.DisplayAlert(ResStrings.AppUpdateRequired_Ttl, ResStrings.AppUpdateRequired_Msg, ResStrings.UpdateNow_Btn);
                }
                else if (userMetadata.SuggestUpdate && !(await DialogHelper.DisplayAlert(ResStrings.AppUpdateRequired_Ttl, ResStrings.AppUpdateRequired_Msg, ResStrings.UpdateNow_Btn, ResStrings.Later_Btn)))
                {
                    return false;
                }


                string url;

                // Picks the store page for the running platform; any platform other than iOS and
                // Android gets the default link.
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        url = @"https://itunes.apple.com/fr/app/selvedex/idYOUR_APP_STORE_ID?mt=8";
                        break;
                    case Device.Android:
                        url = @"https://play.google.com/store/apps/details?id=YOUR_PACKAGE_NAME";
                        break;
                    default:
                        url = @"https://www.microsoft.com/store/apps/YOUR_STORE_ID";
                        break;
                }

                await Launcher.OpenAsync(new Uri(url));

                return false;


            }


            // The debug flags below are read from MyDevice, so they reflect the device record
            // imported here.
            await SingletonBase<UserManager>.Instance.ImportServerVersion(userMetadata.Device);
            FormFactory.DebugUi = SingletonBase<UserManager>.Instance.MyDevice.DebugUi;
            FormFactory.DebugAllFields = SingletonBase<UserManager>.Instance.MyDevice.DebugAllFields;

            if (SingletonBase<UserManager>.Instance.IsAuthenticated)
            {
                MessageHelper.ApplicationMessageHelper.SendDeviceAuthenticated();
            }


            // Only UpdateFailed stops here; any other status continues, and the updater's own
            // UpdateStatus decides below whether the menu is rebuilt.
            var formDefinitionResult = await SingletonBase<FormDefinitionUpdater>.Instance.CheckFormDefinitionUpToDate(userMetadata.FormMetadataList);

            if (formDefinitionResult == UpdateStatus.UpdateFailed)
            {
                return false;
            }


            if (SingletonBase<FormDefinitionUpdater>.Instance.UpdateStatus == UpdateStatus.Updated
                    || userMetadata.UserRightsChanged)
            {
                await CrossViewModelLocator.Instance.AppShellViewModel.LoadMenuAsync();
            }



            await SingletonBase<DataImportManager>.Instance.CheckPackagesUpToDate(userMetadata.PackagesMetadata);

            // By default the form data import is not awaited, so true can be returned before the
            // data is in place; pass awaitData to wait for it.
            if (!awaitData)
            {
                SingletonBase<DataImportManager>.Instance
                    .UpdateFormData(userMetadata).Forget();
            }
            else
            {
                await SingletonBase<DataImportManager>.Instance
                    .UpdateFormData(userMetadata);
            }


            return true;
        }

        /// <summary>
        /// The environment is stored before ApiService switches, and ResetAppData reads this stored
        /// value back so the choice survives a reset.
        /// </summary>
        public async Task ChangeSelectedEnvironment(EnvironmentModel newEnvironment)
        {

            await SingletonBase<LocalStoreHandler>.Instance.PutObject("SelectedEnvironment", newEnvironment);

            ApiService.Environment = newEnvironment;
        }

        /// <summary>
        /// Only one reset runs at a time: later callers poll every 250 ms until the flag clears,
        /// and the finally block clears it even when a step throws.
        /// </summary>
        public async Task ResetAppData()
        {

            while (_isProcessingReset)
            {
                await Task.Delay(250);
            }

            try
            {
                _isProcessingReset = true;

                using (await HudHelper.Instance.GetBusyHud())
                {

                    // The importer and the three background tasks are stopped and locked before
                    // any data is cleared and unlocked only after the stores and view models are
                    // reset.
                    SingletonBase<DataImportManager>.Instance.Lock();
                    await SingletonBase<DataSyncTask>.Instance.StopAndLock();
                    await SingletonBase<DownloadTask>.Instance.StopAndLock();
                    await SingletonBase<UploadTask>.Instance.StopAndLock();




                    await SingletonBase<SignalRManager>.Instance.Disconnect();

                    await SingletonBase<UserManager>.Instance.Reset();

                    // Clearing the sync date makes the next metadata request start from
                    // DateTimeOffset.MinValue.
                    await SingletonBase<LocalStoreHandler>.Instance.PutObject<DateTimeOffset?>("LastServerSyncDate", null);



                    // The selected environment is read before InvalidateAll and written back
                    // afterwards, falling back to Constants.Environment when none was stored.
                    var selectedEnv = await SingletonBase<LocalStoreHandler>.Instance.GetObject<EnvironmentModel>("SelectedEnvironment");

                    await SingletonBase<LocalStoreHandler>.Instance.InvalidateAll();

                    SingletonBase<FormDataManager>.Instance.ClearMemory();
                    SingletonBase<FormDefinitionCacheManager>.Instance.ClearCaches();

                    await SingletonBase<LocalStoreHandler>.Instance.PutObject("SelectedEnvironment", selectedEnv ?? Constants.Environment);

                    await SingletonBase<LocalStoreHandler>.Instance.PutObject<bool?>("SampleDataInitializationDone", false);

                    CrossViewModelLocator.Instance.MapViewModel.ClearNearByObjects();
                    await CrossViewModelLocator.Instance.ApplicationViewModel.Reset();

                    SingletonBase<DataImportManager>.Instance.Unlock();
                    SingletonBase<DataSyncTask>.Instance.Unlock();
                    SingletonBase<DownloadTask>.Instance.Unlock();
                    SingletonBase<UploadTask>.Instance.Unlock();

                    // InitViewModel runs last, once the tasks are unlocked again.
                    await CrossViewModelLocator.Instance.ApplicationViewModel.InitViewModel();

                }
            }
            finally
            {
                _isProcessingReset = false;
            }

        }
    }
}
