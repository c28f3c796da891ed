/*
 * A settings page that binds to the shared SettingsViewModel from the locator and keeps its
 * controls in step with stored preferences. The two photo switches read and write the UserManager
 * singleton's device settings directly. Storage, numeric, language and environment changes are
 * passed to the view model. Each time the page appears, the controls are reset from current
 * values. A language change swaps in a new AppShell.
 */
using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Common.ViewModels.UserProfil;
using LanraVel.Client.Common.Views.Navigation;
using Syncfusion.SfNumericTextBox.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.UserProfile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : SelvedexBasePage
    {
        public SettingsViewModel ViewModel { get; private set; }

        public SettingsPage()
        {
            InitializeComponent();
            // The view model is the locator's shared instance, so its state and event subscribers
            // can outlive this page.
            this.ViewModel = CrossViewModelLocator.Instance.SettingsViewModel;
            this.BindingContext = this.ViewModel;

            this.ViewModel.OnLanguageChanged += OnLanguageChanged;
        }

        private void OnLanguageChanged(object sender, string e)
        {
            // Unsubscribing before the main page is replaced stops this discarded page from
            // handling later language events.
            this.ViewModel.OnLanguageChanged -= OnLanguageChanged;

            App.Current.MainPage = new AppShell();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Setting a switch's IsToggled to a new value raises its Toggled handler, which writes
            // that same value back through UserManager.
            RefreshSettings();
            this.ViewModel.UpdateIsUnitUser();
        }

        protected async override void OnDisappearing()
        {
            await this.ViewModel.UpdatePhotoQuality();
        }

        private async void SavePhotoToAlbum_OnToggled(object sender, ToggledEventArgs e)
        {
            await LanraVel.Common.Framework.Manager.SingletonBase<LanraVel.Client.Common.Domain.Manager.UserManager>
                    .Instance.SetSavePhotoToAlbum(SwtSavePhotoToAlbum.IsToggled);
        }

        private async void AddDatetimeStampToPhoto_OnToggled(object sender, ToggledEventArgs e)
        {
            await LanraVel.Common.Framework.Manager.SingletonBase<LanraVel.Client.Common.Domain.Manager.UserManager>
                    .Instance.AddDatetimeStampToPhoto(SwtAddDatetimeStampToPhoto.IsToggled);
        }

        private void RefreshSettings()
        {
            this.SwtSavePhotoToAlbum.IsToggled = LanraVel.Common.Framework.Manager.SingletonBase<LanraVel.Client.Common.Domain.Manager.UserManager>
                    .Instance.MyDevice.SavePhotoToAlbum;

            this.SwtAddDatetimeStampToPhoto.IsToggled = LanraVel.Common.Framework.Manager.SingletonBase<LanraVel.Client.Common.Domain.Manager.UserManager>
                    .Instance.MyDevice.AddDatetimeStampToPhoto;

            // Setting SelectedItem can raise Language_OnSelectedIndexChanged, which calls
            // UpdateLanguage with the value just read.
            this.LanguagePicker.SelectedItem = this.ViewModel.SelectedLang;
        }

        private async void UserExternalStorage_OnToggled(object sender, ToggledEventArgs e)
        {
            await this.ViewModel.Update();
        }

        private async void Language_OnSelectedIndexChanged(object sender, System.EventArgs e)
        {
            await this.ViewModel.UpdateLanguage(this.LanguagePicker.SelectedItem as string);
        }

        private async void SfNumericTextBox_ValueChanged(object sender, ValueEventArgs e)
        {
            await this.ViewModel.Update();
        }

		private async void Environment_OnToggled(object sender, ToggledEventArgs e)
        {
            // When a switch is turned off, only the view model's flags are updated and no
            // environment change is made.
            if (!e.Value)
            {
                this.ViewModel.UpdateEnvFlags();
                return;
            }

			// Any switch other than SwtTraining or SwtTesting that is turned on selects the "Prod"
			// entry.
			var env = LanraVel.Common.Constants.Environments["Prod"];

            if (sender == this.SwtTraining)
            {
                env = LanraVel.Common.Constants.Environments["Training"];
            }
            else if (sender == this.SwtTesting)
            {
                env = LanraVel.Common.Constants.Environments["Testing"];
            }

            await this.ViewModel.ChangeEnvironment(env);
        }
    }
}
