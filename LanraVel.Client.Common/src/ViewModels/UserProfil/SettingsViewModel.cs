/*
 * Backs the settings page. The constructor copies device settings (storage, photo quality and
 * width, map item count) and version info into bindable properties, and the update methods write
 * edited values back onto MyDevice and save them through UserManager. Language choice works on
 * localized display names, which UpdateLanguage maps to two-letter codes and
 * GetCurrentLocalizedLanguage maps back. The environment flags mirror ApiService.Environment and
 * are refreshed after every ChangeEnvironment attempt. The training environment title depends on
 * whether the user's mail is a unit mail.
 */
using GalaSoft.MvvmLight.Command;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Services;
using LanraVel.Common.Framework.Manager;
using LanraVel.Common.Model.Common;
using LanraVel.Common.Tools;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unit.Common.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LanraVel.Client.Common.ViewModels.UserProfil
{
    public class SettingsViewModel : BaseViewModel
    {
        private bool _useExternalStorage;
        public bool UseExternalStorage
        {
            get { return _useExternalStorage; }
            set { Set(ref _useExternalStorage, value); }
        }

        /// <summary>
        /// Computed in the constructor: false only when running on iOS.
        /// </summary>
        public bool CanUseExternalStorage { get; set; }

        public string AppVersion { get; set; }

        public string BuildVersion { get; set; }

        public string Copyright
        {
            get { return $"© Sample Software {DateTime.Now.Year}"; }
        }

        private int _mapItemsCount;
        public int MapItemsCount
        {
            get { return _mapItemsCount; }
            set { Set(ref _mapItemsCount, value); }
        }

        private int _photoQuality;
        public int PhotoQuality
        {
            get { return _photoQuality; }
            set
            {
                Set(ref _photoQuality, value);
                // Every assignment, including the one in the constructor, reformats the label text
                // so it stays in step with the value; PhotoSize does the same for PhotoSizeText.
                PhotoQualityText = string.Format(ResStrings.Settings_Quality_Lbl, value);
            }
        }

        private string _photoQualityText;
        public string PhotoQualityText
        {
            get { return _photoQualityText; }
            set { Set(ref _photoQualityText, value); }
        }

        private int _photoSize;
        public int PhotoSize
        {
            get { return _photoSize; }
            set
            {
                Set(ref _photoSize, value);
                PhotoSizeText = string.Format(ResStrings.Settings_Resolution_Lbl, value);
            }
        }

        private string _photoSizeText;
        public string PhotoSizeText
        {
            get { return _photoSizeText; }
            set { Set(ref _photoSizeText, value); }
        }

        private bool _isProductionEnvironment;
        public bool IsProductionEnvironment
        {
            get { return _isProductionEnvironment; }
            set { Set(ref _isProductionEnvironment, value); }
        }

        private bool _isTrainingEnvironment;
        public bool IsTrainingEnvironment
        {
            get { return _isTrainingEnvironment; }
            set { Set(ref _isTrainingEnvironment, value); }
        }

        private bool _isTestingEnvironment;
        public bool IsTestingEnvironment
        {
            get { return _isTestingEnvironment; }
            set { Set(ref _isTestingEnvironment, value); }
        }

        private bool _isUnitUser;
        public bool IsUnitUser
        {
            get { return _isUnitUser; }
            set
            {
                // Only a real change updates the field and the environment title, so assigning the
                // same value again does nothing here.
                if (_isUnitUser != value)
                {
                    Set(ref _isUnitUser, value);
                    UpdateEnvironementTtl();
                }
            }
        }

        private string _environmentTrainingTtl;
        public string EnvironmentTrainingTtl
        {
            get { return _environmentTrainingTtl; }
            set { Set(ref _environmentTrainingTtl, value); }
        }

        /// <summary>
        /// Holds the display names of the five languages, written in the current UI language.
        /// </summary>
        public List<string> LangItems { get; set; }
        public EventHandler<string> OnLanguageChanged;
        public string SelectedLang { get; set; }

        public SettingsViewModel()
        {
            // Properties are set through their setters so the photo label texts get formatted as
            // well. UpdateEnvironementTtl runs while IsUnitUser is still false, so the resource
            // training title is used until UpdateIsUnitUser is called.
            CanUseExternalStorage = Device.RuntimePlatform != Device.iOS;
            UseExternalStorage = MyDevice.UseExternalStorage;
            PhotoQuality = MyDevice.PhotoQualityVl;
            PhotoSize = MyDevice.PhotoMaxWidth;
            MapItemsCount = MyDevice.MapItemsCount;
            UpdateEnvironementTtl();

            AppVersion = "App version: " + VersionTracking.CurrentVersion;
            BuildVersion = "Build number: " + VersionTracking.CurrentBuild;

            InitLanguagesList();
            SelectedLang = GetCurrentLocalizedLanguage();
        }

        private void InitLanguagesList()
        {
            LangItems = new List<string>
            {
                ResStrings.LanguageEnglish,
                ResStrings.LanguageGerman,
                ResStrings.LanguageFrench,
                ResStrings.LanguageSpanish,
                ResStrings.LanguageItalian,
            };
        }

        private string GetCurrentLocalizedLanguage()
        {
            // Maps the device's two-letter code to a display name; "en" and any code not listed
            // give English.
            switch (UserManager.Instance.MyDevice.TwoLettersLanguageCd)
            {
                case "fr":
                    return ResStrings.LanguageFrench;
                case "de":
                    return ResStrings.LanguageGerman;
                case "it":
                    return ResStrings.LanguageItalian;
                case "es":
                    return ResStrings.LanguageSpanish;
                case "en":
                default:
                    return ResStrings.LanguageEnglish;
            }
        }

        public void UpdateIsUnitUser()
        {
            IsUnitUser = MailHelper.IsUnitMail(MyUser.Mail);
            // Forces a change notification even when the value stayed the same, since the setter
            // skips equal values.
            RaisePropertyChanged(nameof(IsUnitUser));
        }

        private void UpdateEnvironementTtl()
        {
            // Starts from the resource title each time, so switching IsUnitUser back to false
            // restores it.
            EnvironmentTrainingTtl = ResStrings.EnvironmentTraining_Ttl;
            if (IsUnitUser)
                EnvironmentTrainingTtl = "Training (ik Test)";
            RaisePropertyChanged(nameof(EnvironmentTrainingTtl));
        }

        public async Task UpdateLanguage(string newLang)
        {
            // Nothing is saved or raised when the chosen name is already the selected one.
            if (SelectedLang == newLang)
                return;

            // The name is compared with ResStrings before SetLanguage runs, while those still
            // return names in the current language; any unmatched name falls back to "en".
            var selectedCodlanguage = "en";
            if (newLang == ResStrings.LanguageFrench)
                selectedCodlanguage = "fr";

            else if (newLang == ResStrings.LanguageGerman)
                selectedCodlanguage = "de";

            else if (newLang == ResStrings.LanguageItalian)
                selectedCodlanguage = "it";

            else if (newLang == ResStrings.LanguageSpanish)
                selectedCodlanguage = "es";

            // Order matters: after the culture changes, ResStrings return names in the new
            // language, so SelectedLang and LangItems are rebuilt from them only after the device
            // is saved. For example, picking the French name stores "fr" as CultureName, and
            // SelectedLang then becomes the French name as written in French.
            await CultureService.SetLanguage(selectedCodlanguage);

            UserManager.Instance.MyDevice.CultureName = selectedCodlanguage;
            await UserManager.Instance.SaveUserAndDevice(false);
            SelectedLang = GetCurrentLocalizedLanguage();
            InitLanguagesList();

            // Subscribers receive the two-letter code, not the display name.
            OnLanguageChanged?.Invoke(this, selectedCodlanguage);
        }

        public async Task UpdatePhotoQuality()
        {
            // Without a device there is nowhere to store the values, so nothing is saved.
            if (MyDevice == null)
                return;

            // Both photo values are copied before the save, so one save persists quality and width
            // together.
            MyDevice.PhotoQualityVl = PhotoQuality;
            MyDevice.PhotoMaxWidth = PhotoSize;

            await RunSafe(async () =>
            {
                await UserManager.Instance.SaveUserAndDevice(false);
            });
        }

        public async Task Update()
        {
            // Copies the map item count and the storage choice onto the device, then saves user
            // and device through RunSafe.
            MyDevice.MapItemsCount = MapItemsCount;
            MyDevice.UseExternalStorage = UseExternalStorage;

            await RunSafe(async () =>
            {
                await UserManager.Instance.SaveUserAndDevice(false);
            });
        }

        public async Task ChangeEnvironment(EnvironmentModel environnement)
        {
            try
            {
                // Choosing the environment that is already active returns before any dialog, and
                // the finally block still refreshes the flags.
                if (IsProductionEnvironment && environnement.EnvironmentName == "Prod")
                    return;

                if (IsTrainingEnvironment && environnement.EnvironmentName == "Training")
                    return;

                if (IsTestingEnvironment && environnement.EnvironmentName == "Testing")
                    return;

                var isCanceled = await Client.Common.Tools.Helpers.DialogHelper.DisplayAlert(
                    ResStrings.SwitchEnvironment_Ttl,
                    ResStrings.SwitchEnvironment_Msg,
                    ResStrings.Ok_Btn,
                    ResStrings.Cancel_Btn);

                // The switch goes ahead only when the dialog returns true.
                if (!isCanceled)
                    return;

                if (environnement != null)
                {
                    // The environment switch is followed by a reset of the app data, then a
                    // success HUD.
                    await ApplicationManager.Instance.ChangeSelectedEnvironment(environnement);
                    await ApplicationManager.Instance.ResetAppData();
                    await Client.Common.Tools.Helpers.HudHelper.Instance.DisplaySuccess();
                }
            }
            finally
            {
                // Runs on every exit, including early returns and exceptions, so the three flags
                // match ApiService.Environment afterwards.
                UpdateEnvFlags();
            }
        }

        public void UpdateEnvFlags()
        {
            // At most one flag is true; an environment name other than these three leaves all
            // three false.
            IsProductionEnvironment = ApiService.Environment.EnvironmentName == "Prod";
            IsTrainingEnvironment = ApiService.Environment.EnvironmentName == "Training";
            IsTestingEnvironment = ApiService.Environment.EnvironmentName == "Testing";

            RaisePropertyChanged(nameof(IsProductionEnvironment));
            RaisePropertyChanged(nameof(IsTrainingEnvironment));
            RaisePropertyChanged(nameof(IsTestingEnvironment));
        }

    }
}
