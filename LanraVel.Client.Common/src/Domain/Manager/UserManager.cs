/*
 * Holds the current device record and its user, stored in the local store under "MyDevice", and
 * keeps it in step with the server. Initialize must run first: it configures the API service,
 * resolves the device and push services, loads or creates the device record, and refreshes culture
 * and install id. Server responses replace the local record through ImportServerVersion, which
 * moves push tags when the user changes and then saves. A lock flag lets UpdateMapMaterial hold
 * off other saves while it edits map download states.
 */
using LanraVel.Client.Common.Framework.Helper;
using LanraVel.Client.Common.Services;
using LanraVel.Client.Common.Services.Interfaces;
using LanraVel.Client.Common.Tools.Helpers;
using static LanraVel.Common.Constants;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Framework.Model;
using LanraVel.Common.Manager;
using LanraVel.Common.Model.Authentication;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.Map;
using LanraVel.Common.Model.User;
using LanraVel.Common.WebApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using DeviceInfo = LanraVel.Common.Model.User.DeviceInfo;

namespace LanraVel.Client.Common.Domain.Manager
{
    public class UserManager : SingletonBase<UserManager>, ISingletonManageable, IAppUserManager
    {
        /// <summary>
        /// While set, SaveUserAndDevice calls without nolock wait in 250 ms steps.
        /// </summary>
        private bool _lockUserSave;

        private IDeviceService _deviceService;
        private IPushNotificationService _pushNotificationService;

        public UserModel MyUser
        {
            // Null while no device is loaded, such as before Initialize or after Reset.
            get { return MyDevice?.User; }
        }

        public DeviceModel MyDevice { get; private set; }

        public DeviceInfo DeviceInfo { get; private set; }


        public bool IsInitialized { get; private set; }
        /// <summary>
        /// Requires both a user and an Authenticated status on the device.
        /// </summary>
        public bool IsAuthenticated { get { return MyUser != null && MyDevice.Status == AuthorizationStatus.Authenticated; } }

        public async Task Initialize()
        {
            await ApiService.Configure(this);
            _deviceService = SingletonBase<IoCHelper>.Instance.GetInstance<IDeviceService>();
            _pushNotificationService = SingletonBase<IoCHelper>.Instance.GetInstance<IPushNotificationService>();
            DeviceInfo = _deviceService.GetDeviceInfo();
            // On first run a new device is built with empty ids, status New and an empty user;
            // otherwise the stored record is used.
            MyDevice = await SingletonBase<LocalStoreHandler>.Instance.GetOrCreateObject("MyDevice",
                () => new DeviceModel
                {
                    Id = Guid.Empty,
                    UniqueDeviceIdentifier = DeviceInfo.DeviceUid,
                    CultureName = CultureService.GetSystemCultureName(),
                    Status = AuthorizationStatus.New,
                    User = new UserModel { Id = Guid.Empty },
                });
            // Culture and install id are refreshed on every start but only persisted by the next
            // save.
            MyDevice.CultureName = CultureService.GetSystemCultureName();
            MyDevice.AppCenterInstallId = await Microsoft.AppCenter.AppCenter.GetInstallIdAsync();

            Microsoft.AppCenter.AppCenter.SetUserId(MyDevice.UniqueDeviceIdentifier);
            IsInitialized = true;

            // Push tags are registered here only when none were recorded yet and the device
            // already has a user.
            var notificationUserId = await SecureStorage.GetAsync("NotificationTagsUserId");
            if (notificationUserId == null && MyDevice.UserId != Guid.Empty)
            {
                _pushNotificationService.Update(MyDevice.UserId, MyDevice.UniqueDeviceIdentifier);
                await SecureStorage.SetAsync("NotificationTagsUserId", MyDevice.UserId.ToString());
            }
        }



        /// <summary>
        /// Builds an in-memory device without touching the store or services, so IsInitialized and
        /// DeviceInfo stay unset.
        /// </summary>
        public void InitializeForTest()
        {
            MyDevice = new DeviceModel
            {
                UniqueDeviceIdentifier = Guid.NewGuid().ToString(),
                CultureName = "de-DE",
                User = new UserModel
                {
                    Mandants = new List<MandantModel> { new MandantModel { Id = Mandants.Demo, Name = "Demo" } },
                    Name = "UnitTest user",
                }
            };
        }

        /// <summary>
        /// UpdateMapMaterial passes nolock because it holds the lock itself and would otherwise
        /// wait on its own flag forever.
        /// </summary>
        public async Task SaveUserAndDevice(bool nolock = false)
        {
            while (!nolock && _lockUserSave)
            {
                await Task.Delay(250);
            }
            await SingletonBase<LocalStoreHandler>.Instance.PutObject("MyDevice", MyDevice);
        }

        /// <summary>
        /// Afterwards MyDevice is null, so MyUser is null and IsAuthenticated is false until a
        /// device is loaded again.
        /// </summary>
        public async Task Reset()
        {
            await SingletonBase<LocalStoreHandler>.Instance.DeleteObject<DeviceModel>("MyDevice");
            MyDevice = null;
        }

        /// <summary>
        /// The returned device is imported and saved before the token is refreshed and the SignalR
        /// connection is opened.
        /// </summary>
        public async Task<RegistrationResult> RegisterOrUpdate(RegistrationRequest registrationRequest)
        {
            var result = await ApiService.GetFor<IAuthenticationApi>().RegisterOrUpdate(registrationRequest);
            await ImportServerVersion(result.UpdatedDevice);
            ApiService.RefreshToken();
            await SingletonBase<SignalRManager>.Instance.Connect();
            return result;
        }

        public async Task<bool> SwitchUserDevice(string newUsrMail)
        {
            return await ApiService.GetFor<IAuthenticationApi>().SwitchUserDevice(newUsrMail);
        }

        public async Task<bool> DetachDevice()
        {
            return await ApiService.GetFor<IAuthenticationApi>().DetachDevice();
        }

        public async Task SetSavePhotoToAlbum(bool value)
        {
            MyDevice.SavePhotoToAlbum = value;
            await SaveUserAndDevice();
        }

        public async Task AddDatetimeStampToPhoto(bool value)
        {
            MyDevice.AddDatetimeStampToPhoto = value;
            await SaveUserAndDevice();
        }

        public async Task DeleteMyUserFromServer()
        {
            await ApiService.GetFor<IUserApi>().DeleteMyUser();
        }

        /// <summary>
        /// When the server's user differs from the local one, push tags are moved to the server's
        /// user before the local record is replaced.
        /// </summary>
        public async Task ImportServerVersion(DeviceModel userServerVersion)
        {
            if (userServerVersion.UserId != MyDevice.UserId)
            {
                _pushNotificationService.Update(userServerVersion.UserId, MyDevice.UniqueDeviceIdentifier);
                await SecureStorage.SetAsync("NotificationTagsUserId", MyDevice.UserId.ToString());
            }

            // PreserveLocalData is given the current device before the server version takes its
            // place.
            userServerVersion.PreserveLocalData(MyDevice);

            MyDevice = userServerVersion;
            await SaveUserAndDevice();
        }

        /// <summary>
        /// Returns false for an empty device id, for any exception (reported to AppCenter) or for a
        /// status other than Authenticated; in the last case the device is still imported.
        /// </summary>
        public async Task<bool> TryToRestoreUser()
        {
            try
            {
                var device = await ApiService.GetFor<IAuthenticationApi>().RestoreDevice();
                if (device.Id == Guid.Empty) { return false; }

                await ImportServerVersion(device);

                return device.Status == AuthorizationStatus.Authenticated;
            }
            catch (Exception e)
            {
                AppCenterManager.Instance.Report(e, "Try to restore user failed", "TryToRestoreUser");
                return false;
            }
        }

        /// <summary>
        /// Finds the first package with the id across all map layers, then the material in it; if
        /// either is missing the device is still saved, and finally releases the lock even when the
        /// save throws.
        /// </summary>
        public async Task UpdateMapMaterial(Guid packageId, Guid materialId, OfflineMapDownloadStatus status)
        {
            try
            {
                _lockUserSave = true;
                OfflineMapPackageModel mapPackage = null;
                foreach (var mapLayer in MyDevice.MapLayers)
                {
                    mapPackage = mapLayer.OfflineMapPackagesModel.Where(p => p.Id == packageId).FirstOrDefault();
                    if (mapPackage != null) { break; }
                }

                if (mapPackage == null)
                {
                    await SaveUserAndDevice(true);
                    return;
                }

                var mapMat = mapPackage.OfflineMapMaterials.Where(m => m.Id == materialId).FirstOrDefault();
                if (mapMat == null)
                {
                    await SaveUserAndDevice(true);
                    return;
                }
                mapMat.DownloadStatus = status;
                await SaveUserAndDevice(true);
            }
            finally
            {
                _lockUserSave = false;
            }
        }

    }
}
