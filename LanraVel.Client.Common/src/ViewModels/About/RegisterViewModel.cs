/*
 * Collects the user's mail, company name, phone and an optional activation code, checks them,
 * stores them on the current user and sends a registration request through UserManager, then
 * reacts to the device authorization status in the reply with dialogs, a success message or a data
 * reset. RefreshViewModel is the shared step that rebuilds the visible state from UserManager's
 * current device and user: the status message, the registered and unlink flags, cleared error
 * flags, the mandant and group lists and an emptied activation code. It runs on init, after most
 * registration outcomes, after a detach and whenever a device-authenticated message arrives. The
 * ActivationCode setter and RefreshViewModel both recompute IsActivationCodeEnabled, which is the
 * command's CanExecute condition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Services.Interfaces;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Client.Common.Tools.Messages;
using static LanraVel.Client.Common.Tools.Messages.Message;
using static LanraVel.Common.Constants;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Model.Authentication;
using LanraVel.Common.Model.Enums;

namespace LanraVel.Client.Common.ViewModels.About {
    public class RegisterViewModel : BaseViewModel {
        private readonly IDeviceService _deviceService;
        private string _userMail;
        private string _companyName;
        private string _phoneNumber;
        private string _activationCode;
        private string _userMandantList;
        private string _userGroups;
        private string _userRoles;
        private string _userMessage;

        private bool _isMailRequiredErrorVisible;
        private bool _isMailFormatErrorVisible;
        private bool _isCompanyNameRequiredErrorVisible;
        private bool _isUserMandantListVisible;
        private bool _isUserGroupsVisible;
        private bool _isUserRolesVisible;
        private bool _isActivationCodeInvalidVisible;
        private bool _isActivationCodeEnabled;
        private bool _isRegistered;
        private bool _isUnlinkDeviceVisible;
        private bool _isCloseBtnVisible;
        /// <summary>
        /// Starts with the generic not-registered text; RefreshViewModel replaces it only for the
        /// NewDevice and Blocked statuses, and any other status keeps whatever text was last set.
        /// </summary>
        private string _userNotRegisteredMsg = ResStrings.UserNotRegistered;

        public string UserMail {
            get => _userMail;
            set => Set(ref _userMail, value);
        }

        public string CompanyName {
            get => _companyName;
            set => Set(ref _companyName, value);
        }

        public string PhoneNumber {
            get => _phoneNumber;
            set => Set(ref _phoneNumber, value);
        }

        public string ActivationCode {
            get => _activationCode;
            set {
                Set(ref _activationCode, value);
                // Recomputing here keeps IsActivationCodeEnabled, and so
                // CanExecuteActivateCodeCmd, in step with every edit of the code.
                RefreshIsActivationCodeEnabled();
            }
        }

        public string UserMandantList {
            get => _userMandantList;
            set => Set(ref _userMandantList, value);
        }

        public string UserGroups {
            get => _userGroups;
            set => Set(ref _userGroups, value);
        }

        public string UserRoles {
            get => _userRoles;
            set => Set(ref _userRoles, value);
        }

        public string UserMessage {
            get => _userMessage;
            set => Set(ref _userMessage, value);
        }

        public bool IsMailRequiredErrorVisible {
            get => _isMailRequiredErrorVisible;
            set => Set(ref _isMailRequiredErrorVisible, value);
        }

        public bool IsMailFormatErrorVisible {
            get => _isMailFormatErrorVisible;
            set => Set(ref _isMailFormatErrorVisible, value);
        }

        public bool IsCompanyNameRequiredErrorVisible {
            get => _isCompanyNameRequiredErrorVisible;
            set => Set(ref _isCompanyNameRequiredErrorVisible, value);
        }

        public bool IsUserMandantListVisible {
            get => _isUserMandantListVisible;
            set => Set(ref _isUserMandantListVisible, value);
        }

        public bool IsUserGroupsVisible {
            get => _isUserGroupsVisible;
            set => Set(ref _isUserGroupsVisible, value);
        }

        public bool IsUserRolesVisible {
            get => _isUserRolesVisible;
            set => Set(ref _isUserRolesVisible, value);
        }

        public bool IsActivationCodeInvalidVisible {
            get => _isActivationCodeInvalidVisible;
            set => Set(ref _isActivationCodeInvalidVisible, value);
        }

        public bool IsActivationCodeEnabled {
            get => _isActivationCodeEnabled;
            set => Set(ref _isActivationCodeEnabled, value);
        }

        public bool IsRegistered {
            get => _isRegistered;
            set => Set(ref _isRegistered, value);
        }

        public bool IsUnlinkDeviceVisible {
            get => _isUnlinkDeviceVisible;
            set => Set(ref _isUnlinkDeviceVisible, value);
        }

        public bool IsCloseBtnVisible {
            get => _isCloseBtnVisible;
            set => Set(ref _isCloseBtnVisible, value);
        }

        public string UserNotRegisteredMsg {
            get => _userNotRegisteredMsg;
            set => Set(ref _userNotRegisteredMsg, value);
        }

        public ApplicationViewModel ApplicationViewModel => CrossViewModelLocator.Instance.ApplicationViewModel;

        public RelayCommand ActivateCodeCommand { get; set; }

        /// <summary>
        /// Runs the same registration flow as the form's register action; the typed ActivationCode
        /// travels in the request built there.
        /// </summary>
        private async void ExecuteActivateCodeCmd() {
            await RegisterOrUpdate(true);
        }

        private bool CanExecuteActivateCodeCmd() {
            return IsActivationCodeEnabled;
        }

        public RegisterViewModel(IDeviceService deviceService) {
            _deviceService = deviceService;
            ActivateCodeCommand = new RelayCommand(ExecuteActivateCodeCmd, CanExecuteActivateCodeCmd);
            // Every device-authenticated message triggers a refresh; the task is discarded, so the
            // handler returns without waiting for it.
            MessageHelper.ApplicationMessageHelper.RegisterDeviceAuthenticated(this, o => {
                var _ = RefreshViewModel();
            });
        }

        public void InitViewModel() {
            var _ = RefreshViewModel();
        }

        /// <summary>
        /// Holds the busy HUD for the whole flow, dialogs included. If the form fails validation,
        /// only the error flags and a notification change and nothing is sent.
        /// </summary>
        public async Task RegisterOrUpdate(bool comingFromActivationCode = false) {
            using (await HudHelper.Instance.GetBusyHud()) {
                if (!await CheckAndUpdateCurrentUser()) {
                    return;
                }

                // CheckAndUpdateCurrentUser has already copied the form into MyUser, so Name, Mail
                // and PhoneNumber here are the checked form values, with Mail trimmed.
                var registrationInfo = new RegistrationRequest {
                    AppCenterInstallId = MyDevice.AppCenterInstallId,
                    DeviceInfo = UserManager.Instance.DeviceInfo,
                    Name = MyUser.Name,
                    Mail = MyUser.Mail,
                    PhoneNumber = MyUser.Phone,
                    UserMessage = UserMessage,
                    ActivationCode = ActivationCode
                };

                RegistrationResult registrationResult = null;
                // A non-null result from RunSafeNet is treated as failure, here and in
                // SendMessage; the method then stops before registrationResult is read.
                if (await RunSafeNet(async () => { registrationResult = await UserManager.Instance.RegisterOrUpdate(registrationInfo); }) != null) { return; }

                // On an invalid code the method stops before any refresh, so the form fields and
                // the typed code stay as entered for correction.
                IsActivationCodeInvalidVisible = registrationResult.ActivationCodeStatus == ActivationCodeStatus.Invalid;
                if (IsActivationCodeInvalidVisible) {
                    return;
                }

                // The updated device's status picks the response; any status not listed below
                // throws ArgumentOutOfRangeException while the busy HUD is still held.
                switch (registrationResult.UpdatedDevice.Status) {
                    case AuthorizationStatus.NotDefined:
                    case AuthorizationStatus.Blocked:
                        // Passing the result makes the refresh import the server's device before
                        // the alert is shown.
                        await RefreshViewModel(registrationResult);
                        await DialogHelper.DisplayAlert(ResStrings.LicenceRequestSentTitle, ResStrings.LicenceRequestSentMsg,ResStrings.Ok_Btn);
                        break;
                    case AuthorizationStatus.NewDevice:
                        await RefreshViewModel(registrationResult);
                        await DialogHelper.DisplayAlert(ResStrings.LicenceRequestNewDeviceTitle, ResStrings.LicenceRequestNewDeviceMsg,ResStrings.Ok_Btn);
                        break;
                    case AuthorizationStatus.Authorized:
                        // Within Authorized, NotifiedUserMail shows the two-step notice, Used or
                        // Valid either offers a user switch or shows success, and any other code
                        // status skips the refresh; all of these except a cancelled switch end
                        // with StartSync(false).
                        if (registrationResult.ActivationCodeStatus == ActivationCodeStatus.NotifiedUserMail) {
                            await RefreshViewModel(registrationResult);
                            await DialogHelper.DisplayAlert(ResStrings.Information_Ttl,
                                ResStrings.TwoStepValidation_Msg,
                                ResStrings.Ok_Btn);
                        } else if (registrationResult.ActivationCodeStatus == ActivationCodeStatus.Used || registrationResult.ActivationCodeStatus == ActivationCodeStatus.Valid) {
                            // Here the server did not accept the mail change; the user may confirm
                            // a switch of this device to the entered mail, and cancelling
                            // refreshes from the stored user without importing the result and
                            // returns before the sync.
                            if (registrationResult.MailChangeRefused) {
                                if (!await DialogHelper.DisplayAlert(ResStrings.SwitchAnotherUser_Ttl,
                                        ResStrings.SwitchAnotherUser_Msg,
                                        ResStrings.Ok_Btn,
                                        ResStrings.Cancel_Btn)) {
                                    await RefreshViewModel();
                                    return;
                                }

                                // ResetAppData and the refresh run after this call whatever
                                // RunSafeNet returns.
                                await RunSafeNet(async () => {
                                    await UserManager.Instance.SwitchUserDevice(registrationInfo.Mail);
                                });
                                await ApplicationManager.Instance.ResetAppData();
                                await RefreshViewModel();
                            } else {
                                await RefreshViewModel(registrationResult);
                                await HudHelper.Instance.ShowSuccess(ResStrings.SmartPhoneRegisteredMessage);
                            }
                        }
                        await ApplicationManager.Instance.StartSync(false);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Asks for confirmation, detaches the device, wipes local app data and refreshes; the
        /// reset and refresh run whatever RunSafeNet returns.
        /// </summary>
        public async Task DetachDevice() {
            if (!await DialogHelper.DisplayAlert(ResStrings.Detach_Btn, ResStrings.DetachDevice_Msg, ResStrings.Ok_Btn, ResStrings.Cancel_Btn)) return;
            await RunSafeNet(async () => {
                await UserManager.Instance.DetachDevice();
            });
            await ApplicationManager.Instance.ResetAppData();
            await RefreshViewModel();
        }

        public async Task SendMessage() {
            // A null or empty message returns before the HUD or any network call; a
            // whitespace-only message is still sent.
            if (string.IsNullOrEmpty(UserMessage)) return;
            using (await HudHelper.Instance.GetBusyHud()) {
                // The sent notification appears only when RunSafeNet returns null, the same
                // success convention as in RegisterOrUpdate.
                if (await RunSafeNet(async () => {
                        await ApplicationManager.Instance.SendMessage(UserMessage);
                    }) == null) {
                    MessageHelper.NotificationMessageHelper.Send(new NotificationMessage(ResStrings.MessageSent_Msg, ResStrings.MessageSent_Ttl,ResStrings.Ok_Btn, null, null));
                }
            }
        }

        private void RefreshIsActivationCodeEnabled() {
            // Needs both a non-empty code and a reachable remote; reachability is read only when
            // the code changes or a refresh runs, so a change in connectivity alone does not
            // update the flag.
            IsActivationCodeEnabled = !string.IsNullOrEmpty(ActivationCode) && App.IsRemoteReachable;
        }

        private async Task RefreshViewModel(RegistrationResult registrationResult = null) {
            switch (UserManager.Instance.MyDevice.Status) {
                case AuthorizationStatus.NewDevice:
                    UserNotRegisteredMsg = ResStrings.LicenceRequestNewDeviceMsg;
                    break;
                case AuthorizationStatus.Blocked:
                    UserNotRegisteredMsg = "Device blocked, please contact Northwind Support";
                    break;
            }

            IsRegistered = UserManager.Instance.IsAuthenticated;
            // The unlink option needs an authenticated user who is either an admin or has
            // IsUnlinkDeviceVisible equal to true.
            IsUnlinkDeviceVisible = IsRegistered && (UserManager.Instance.MyUser.IsAdmin || UserManager.Instance.MyUser.IsUnlinkDeviceVisible == true);
            IsCloseBtnVisible = IsRegistered;
            // These error and list flags are reset on every refresh; IsMailFormatErrorVisible is
            // not among them and keeps the value CheckAndUpdateCurrentUser last gave it.
            IsMailRequiredErrorVisible = false;
            IsCompanyNameRequiredErrorVisible = false;
            IsUserGroupsVisible = false;
            IsUserRolesVisible = false;
            IsUserMandantListVisible = false;
            IsActivationCodeInvalidVisible = false;
            
            // The server device is imported only when a result carrying an updated device is
            // passed; RegisterOrUpdate returns early on an invalid code, so from that path the
            // invalid flag recomputed here ends up false.
            if (registrationResult?.UpdatedDevice != null) {
                await UserManager.Instance.ImportServerVersion(registrationResult.UpdatedDevice);
                IsActivationCodeInvalidVisible = registrationResult.ActivationCodeStatus == ActivationCodeStatus.Invalid;
            }

            // Read after the import so the fields show whatever the user object holds at that
            // point.
            UserMail = MyUser.Mail;
            CompanyName = MyUser.Name;
            PhoneNumber = MyUser.Phone;
            
            // The Demo mandant is left out and names are sorted, so mandants named Beta, Alpha and
            // Alpha give "- Alpha\n- Beta" after Distinct. With no mandants the previous text is
            // not cleared, only kept hidden by the reset above.
            var userMandants = MyUser.Mandants.Where(o => o.Id != Mandants.Demo).OrderBy(o => o.Name).ToList();
            var userGroups = new List<string>();
            userGroups.AddRange(userMandants.Select(o => o.Name));
            if (userGroups.Count > 0) {
                IsUserMandantListVisible = IsRegistered;
                UserMandantList = "- " + string.Join("\n- ", userGroups.Distinct());
            }

            // Group names are joined in their stored order, and the list is shown only to a
            // registered user.
            if (MyUser.UserGroups.Count > 0) {
                IsUserGroupsVisible = IsRegistered;
                UserGroups = "- " + string.Join("\n- ", MyUser.UserGroups.Distinct());
            }

            // Setting the code through the property already recomputes the enabled flag; the
            // explicit call repeats it.
            ActivationCode = null;
            RefreshIsActivationCodeEnabled();
        }

        /// <summary>
        /// Checks the mail as required, then its format, then the company name as required,
        /// stopping at the first failure with its flag and a single notification. On success it
        /// copies the form to MyUser and saves it before any network call, so the values persist
        /// even if the request later fails. The phone is optional and only the mail is trimmed, so
        /// a whitespace-only company name passes.
        /// </summary>
        private async Task<bool> CheckAndUpdateCurrentUser() {
            // Mail
            UserMail = UserMail?.Trim();
            IsMailRequiredErrorVisible = string.IsNullOrEmpty(UserMail);
            if (IsMailRequiredErrorVisible) {
                IsMailRequiredErrorVisible = true;
                MessageHelper.NotificationMessageHelper.Send(new NotificationMessage(ResStrings.EmailRequired_Msg, ResStrings.RegisterFormIncomplete_Ttl,ResStrings.Ok_Btn, null, null));
                return false;
            }

            IsMailFormatErrorVisible = !RegistrationRequest.IsValidMail(UserMail);
            if (IsMailFormatErrorVisible) {
                IsMailFormatErrorVisible = true;
                MessageHelper.NotificationMessageHelper.Send(new NotificationMessage(ResStrings.EmailWrongFormat_Msg, ResStrings.RegisterFormIncomplete_Ttl,ResStrings.Ok_Btn, null, null));
                return false;
            }

            // CompanyName
            IsCompanyNameRequiredErrorVisible = string.IsNullOrEmpty(CompanyName);
            if (IsCompanyNameRequiredErrorVisible) {
                IsCompanyNameRequiredErrorVisible = true;
                MessageHelper.NotificationMessageHelper.Send(new NotificationMessage(ResStrings.NameCompanyRequired_Msg, ResStrings.RegisterFormIncomplete_Ttl,ResStrings.Ok_Btn, null, null));
                return false;
            }

            MyUser.Name = CompanyName;
            MyUser.Mail = UserMail;
            MyUser.Phone = PhoneNumber;

            await UserManager.Instance.SaveUserAndDevice(false);
            return true;
        }
    }
}
