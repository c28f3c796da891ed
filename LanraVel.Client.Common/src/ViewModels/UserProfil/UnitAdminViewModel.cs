/*
 * Drives an admin screen for switching the server environment, toggling form debug options, and
 * resetting or deleting the user. InitAsync should run before the commands: it loads the
 * environment list, the device and user ids, the stored environment and the debug flags, then
 * clears _isServerChanged. The SelectedEnvironment setter and OnSaveExecuted share that flag, so a
 * save asks to switch and wipe data only when a differently named environment was picked after
 * loading. Reset and delete go through confirmation messages whose callbacks do the work.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Threading.Tasks;
using Unit.Common.Services;
using LanraVel.Client.Common.Resources;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using LanraVel.Client.Common.Services;
using LanraVel.Common.Framework.Manager;
using LanraVel.Client.Common.Services.Interfaces;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Common.Model.Common;

namespace LanraVel.Client.Common.ViewModels.UserProfil
{
    public class UnitAdminViewModel : BaseViewModel
    {
        private readonly IDatabaseService _databaseService;

        private bool _isDevCommandVisible;
        public bool IsDevCommandVisible {
            get => _isDevCommandVisible;
            set => Set(ref _isDevCommandVisible, value);
        }

        private List<string> _environementsList;
        public List<string> EnvironementsList {
            get => _environementsList;
            set => Set(ref _environementsList, value);
        }

        private EnvironmentModel _selectedEnvironment;
        public EnvironmentModel SelectedEnvironment {
            get => _selectedEnvironment;
            set
            {
                // Not marked as changed for the first assignment from null, and compared by name
                // (each read of an environment gives a new object), so the load in InitAsync never
                // counts as a server change.
                _isServerChanged = _selectedEnvironment?.EnvironmentName != value?.EnvironmentName && _selectedEnvironment != null;
                Set(ref _selectedEnvironment, value);
            }
        }

        /// <summary>
        /// Set by the SelectedEnvironment setter, cleared at the end of InitAsync and after a
        /// confirmed switch in OnSaveExecuted.
        /// </summary>
        private bool _isServerChanged;

        private string _deviceId;
        public string DeviceId {
            get => _deviceId;
            set => Set(ref _deviceId, value);
        }

        private string _userId;
        public string UserId {
            get => _userId;
            set => Set(ref _userId, value);
        }

        private bool _debugUi;
        public bool DebugUi
        {
            get => _debugUi;
            set => Set(ref _debugUi, value);
        }

        private bool _debugAllFields;
        public bool DebugAllFields
        {
            get => _debugAllFields;
            set => Set(ref _debugAllFields, value);
        }

        public Command SaveCommand { get; }
        public Command CloseCommand { get; }

        public Command ResetUserCommand { get; }
        public Command DeleteUserCommand { get; }
        public Command SetDevEnvVisibleCommand { get; }

        public UnitAdminViewModel(IDatabaseService databaseService)
        {
            _databaseService = databaseService;

            SaveCommand = new Command(OnSaveExecuted);
            CloseCommand = new Command(OnCloseExecuted);
            ResetUserCommand = new Command(ResetUserExecuted);
            DeleteUserCommand = new Command(DeleteUserCommandExecuted);
            // Toggles IsDevCommandVisible on each execution.
            SetDevEnvVisibleCommand = new Command(() => IsDevCommandVisible = !IsDevCommandVisible);
        }

        public async Task InitAsync()
        {
            EnvironementsList = LanraVel.Common.Constants.Environments.Keys.ToList();
            DeviceId = UserManager.Instance.MyDevice.UniqueDeviceIdentifier;
            UserId = UserManager.Instance.MyDevice.UserId.ToString();

            // The constant environment is the fallback, and a stored environment read below
            // replaces it.
            SelectedEnvironment = LanraVel.Common.Constants.Environment;
            try
            {
                var env = await LocalStoreHandler.Instance.GetObject<EnvironmentModel>("SelectedEnvironment");
                if (env != null)
                {
                    SelectedEnvironment = env;
                }

                // Debug flags come from the device. Any exception in this block is swallowed and
                // keeps the values set so far, including the constant environment if the store
                // read fails.
                DebugUi = MyDevice.DebugUi;
                DebugAllFields = MyDevice.DebugAllFields;
            }
            catch { }

            // Clears the change flag that replacing the constant with a differently named stored
            // environment would have set, so only later picks count.
            _isServerChanged = false;
        }

        public async void OnSaveExecuted()
        {
            // Only a confirmed environment switch wipes data. When the dialog returns false, the
            // method also returns before the debug flags are saved.
            if (SelectedEnvironment != null && _isServerChanged)
            {
                var isCanceled = await Client.Common.Tools.Helpers.DialogHelper.DisplayAlert(
                    "Please confirm",
                    "All smartphone data will be cleared",
                    "Confirm",
                    "Cancel");

                if (!isCanceled)
                    return;

                await ApplicationManager.Instance.ChangeSelectedEnvironment(SelectedEnvironment);
                await ApplicationManager.Instance.ResetAppData();
                _isServerChanged = false;
            }

            // Each debug flag is written to the device, which is saved below, and to FormFactory's
            // static field of the same name.
            MyDevice.DebugUi = DebugUi;
            Client.Common.Views.Form.Factory.FormFactory.DebugUi = DebugUi;

            MyDevice.DebugAllFields = DebugAllFields;
            Client.Common.Views.Form.Factory.FormFactory.DebugAllFields = DebugAllFields;

            await UserManager.Instance.SaveUserAndDevice(false);
            await HudHelper.Instance.DisplaySuccess();
        }

        public async void OnCloseExecuted()
        {
            // Goes to the map page by absolute route.
            await NavigationManager.GoToAsync("//" + NavigationPages.MapPage);
        }

        public void ResetUserExecuted()
        {
            Client.Common.Tools.Messages.MessageHelper.NotificationMessageHelper.Send(
                new Client.Common.Tools.Messages.Message.NotificationMessage(
                    ResStrings.ResetData_Msg,
                    ResStrings.ConfirmDelete_Ttl,
                    ResStrings.Yes,
                    ResStrings.No,
                    async resp =>
                    {
                        // App data is reset only when the answer is yes.
                        if (!resp)
                            return;

                        await ApplicationManager.Instance.ResetAppData();
                    })
            );
        }

        public void DeleteUserCommandExecuted()
        {
            // Non-admin users get no prompt at all.
            if (!UserManager.Instance.MyUser.IsAdmin)
                return;

            Client.Common.Tools.Messages.MessageHelper.NotificationMessageHelper.Send(
                new Client.Common.Tools.Messages.Message.NotificationMessage(
                    "Are you sure you want to delete your user from server? All data associated to user will be deleted.",
                    ResStrings.ConfirmDelete_Ttl,
                    ResStrings.Yes,
                    ResStrings.No,
                    async resp =>
                    {
                        if (!resp)
                            return;

                        // The busy HUD is shown while the server deletion and the local reset run,
                        // and it is disposed as the exception below leaves the using block.
                        using (await HudHelper.Instance.GetBusyHud())
                        {
                            await UserManager.Instance.DeleteMyUserFromServer();
                            await ApplicationManager.Instance.ResetAppData();

                            // Thrown only after the server deletion and the data reset have both
                            // completed.
                            throw new Exception("Crash app for restart");
                        }
                    })
            );
        }
    }
}
