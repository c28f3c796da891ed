/*
 * Drives the settings page, reached through the flyout, and checks what its controls write to the
 * device stored under "MyDevice" and what comes back after a restart. A restart is simulated by
 * calling UserManager.Instance.Initialize again. The shared SettingsViewModel, the device and the
 * shell are used by every test in the collection, so each test puts back what it changed in a
 * finally on the main thread. Stored reads the device from the local store, Open taps the flyout
 * item, and TypeMapItems enters a map item count.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Services;
using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Common.ViewModels.UserProfil;
using LanraVel.Client.Common.Views.UserProfile;
using LanraVel.Common;
using LanraVel.Common.Model.Common;
using LanraVel.Common.Model.User;
using Selvedex.Tests.Jobs.Help;
using Selvedex.Tests.Support;
using Syncfusion.SfNumericTextBox.XForms;
using Syncfusion.SfRangeSlider.XForms;
using Xamarin.Forms;
using Xunit;

namespace Selvedex.Tests.Jobs.Settings
{
    /// <summary>The settings page, opened from the flyout of the app as MainActivity started it.</summary>
    [Collection(AppCollection.Name)]
    public class SettingsTests
    {
        private readonly AppFixture _app;

        public SettingsTests(AppFixture app) => _app = app;

        private static Task<DeviceModel> Stored() => LocalStoreHandler.Instance.GetObject<DeviceModel>("MyDevice");

        private async Task<SettingsPage> Open() =>
            (SettingsPage)await Screen.TapFlyout(_app, ResStrings.SettingsPage_Ttl, nameof(SettingsPage));

        /// <summary>Types into the map item count box and leaves it, as the keyboard's done key does.</summary>
        private Task TypeMapItems(Page page, string text) => _app.OnMain(() =>
        {
            // Single throws unless the page has exactly one numeric box holding exactly one Entry;
            // text and completion are set on that inner Entry.
            var entry = Screen.All<Entry>(Screen.All<SfNumericTextBox>(page).Single()).Single();
            entry.Text = text;
            entry.SendCompleted();
            return Task.CompletedTask;
        });

        [Fact]
        public async Task Photo_map_and_storage_settings_made_on_the_page_are_stored_and_read_back_after_a_restart()
        {
            var viewModel = CrossViewModelLocator.Instance.SettingsViewModel;
            // The stored device before the test, whose values the finally writes back.
            var old = await Stored();
            try
            {
                var page = await Open();
                await _app.OnMain(() =>
                {
                    var sliders = Screen.All<SfRangeSlider>(page).ToList();
                    // The sliders are used by their order: the first sets the photo width and the
                    // second the quality, as the values checked after the restart show.
                    sliders[0].Value = 2400;
                    sliders[1].Value = 55;
                    Screen.Toggle(Screen.Named<Switch>(page, "SwtAddDatetimeStampToPhoto"), true);
                    Screen.Toggle(Screen.Named<Switch>(page, "SwtSavePhotoToAlbum"), true);
                    Screen.Toggle(Screen.Named<Switch>(page, "SwtUseExternalStorage"), true);
                    return Task.CompletedTask;
                });
                await TypeMapItems(page, "400");
                // The quality label follows the slider at once, formatted from the same resource
                // string with 55.
                Assert.Equal(string.Format(ResStrings.Settings_Quality_Lbl, 55), Screen.Named<Label>(page, "QualityLabel").Text);

                // Photo size and quality are saved when the page is left.
                await _app.GoTo("///MapPage", "MapPage");
                // Photo size and quality are only written when the page is left, so the store is
                // polled after navigating away.
                Assert.True(await _app.WaitUntil(async () => (await Stored()).PhotoQualityVl == 55, 10));

                // A restart loads the device from the local store, and the page's view model shows it.
                await _app.OnMain(() => UserManager.Instance.Initialize());
                var device = UserManager.Instance.MyDevice;
                Assert.Equal((2400, 55, 400), (device.PhotoMaxWidth, device.PhotoQualityVl, device.MapItemsCount));
                Assert.True(device.AddDatetimeStampToPhoto && device.SavePhotoToAlbum && device.UseExternalStorage);
                // A new view model built after the restart must read the same values from the
                // reloaded device.
                var restarted = await _app.OnMain(() => new SettingsViewModel());
                Assert.Equal((2400, 55, 400, true), (restarted.PhotoSize, restarted.PhotoQuality, restarted.MapItemsCount, restarted.UseExternalStorage));
            }
            finally
            {
                await _app.OnMain(async () =>
                {
                    (viewModel.PhotoSize, viewModel.PhotoQuality, viewModel.MapItemsCount, viewModel.UseExternalStorage) =
                        (old.PhotoMaxWidth, old.PhotoQualityVl, old.MapItemsCount, old.UseExternalStorage);
                    await viewModel.UpdatePhotoQuality();
                    await viewModel.Update();
                    await UserManager.Instance.SetSavePhotoToAlbum(old.SavePhotoToAlbum);
                    await UserManager.Instance.AddDatetimeStampToPhoto(old.AddDatetimeStampToPhoto);
                });
            }
        }

        [Fact]
        public async Task Map_item_count_typed_outside_20_to_1000_is_stored_at_the_nearest_bound()
        {
            var old = UserManager.Instance.MyDevice.MapItemsCount;
            try
            {
                var page = await Open();
                // 5000 is stored as 1000 and, below, 3 as 20: values outside 20 to 1000 are
                // clamped to the nearer bound.
                await TypeMapItems(page, "5000");
                Assert.True(await _app.WaitUntil(async () => (await Stored()).MapItemsCount == 1000, 10));
                await TypeMapItems(page, "3");
                Assert.True(await _app.WaitUntil(async () => (await Stored()).MapItemsCount == 20, 10));
            }
            finally
            {
                var viewModel = CrossViewModelLocator.Instance.SettingsViewModel;
                // Sets the count back through the view model and saves it with Update, the same
                // path the page uses.
                await _app.OnMain(() => { viewModel.MapItemsCount = old; return viewModel.Update(); });
                await _app.GoTo("///MapPage", "MapPage");
            }
        }

        [Fact]
        public async Task Language_picked_on_the_page_is_stored_on_the_device_and_the_shell_is_built_again_in_it()
        {
            var viewModel = CrossViewModelLocator.Instance.SettingsViewModel;
            var shell = Shell.Current;
            // Captures both default cultures, the device's culture name and the selected language,
            // which the finally puts back.
            var (culture, uiCulture, cultureName, selected) = (CultureInfo.DefaultThreadCurrentCulture, CultureInfo.DefaultThreadCurrentUICulture,
                UserManager.Instance.MyDevice.CultureName, viewModel.SelectedLang);
            try
            {
                var page = await Open();
                var picker = Screen.Named<Picker>(page, "LanguagePicker");
                // The picker lists exactly the view model's LangItems and starts on its current
                // selection.
                Assert.Equal(viewModel.LangItems, picker.ItemsSource.Cast<string>());
                Assert.Equal(selected, picker.SelectedItem);

                await _app.OnMain(() => picker.SelectedItem = ResStrings.LanguageGerman);

                // A new shell replaces the captured one as MainPage and must have a current page
                // before the language is checked.
                Assert.True(await _app.WaitUntil(() => Application.Current.MainPage != shell && Shell.Current?.CurrentPage != null), "the shell is not built again");
                // The choice lands in three places: the device's CultureName, the "Language" store
                // key and the resource culture.
                Assert.Equal("de", (await Stored()).CultureName);
                Assert.Equal("de", await LocalStoreHandler.Instance.GetObject<string>("Language"));
                Assert.Equal("de", ResStrings.Culture.Name);
                Assert.Equal(ResStrings.LanguageGerman, viewModel.SelectedLang);
            }
            finally
            {
                await _app.OnMain(async () =>
                {
                    (CultureInfo.DefaultThreadCurrentCulture, CultureInfo.DefaultThreadCurrentUICulture, ResStrings.Culture) = (culture, uiCulture, null);
                    await LocalStoreHandler.Instance.PutObject("Language", cultureName);
                    UserManager.Instance.MyDevice.CultureName = cultureName;
                    await UserManager.Instance.SaveUserAndDevice();
                    viewModel.SelectedLang = selected;
                    Application.Current.MainPage = shell;
                });
                await _app.GoTo("///MapPage", "MapPage");
            }
        }

        [Fact]
        public async Task Environment_switch_asks_first_then_resets_the_data_and_the_new_environment_holds_after_a_restart()
        {
            var viewModel = CrossViewModelLocator.Instance.SettingsViewModel;
            try
            {
                var page = await Open();
                var training = Screen.Named<Switch>(page, "SwtTraining");
                Assert.True(viewModel.IsProductionEnvironment);

                // The environment in use: nothing to ask, nothing to do.
                var alerts = _app.Alerts.Count;
                // Choosing the environment already in use raises no alert.
                await _app.OnMain(() => viewModel.ChangeEnvironment(Constants.Environments["Prod"]));
                Assert.Equal(alerts, _app.Alerts.Count);

                // Cancelled: the switches go back and the environment stays.
                await _app.OnMain(() => { Screen.Toggle(training, true); return Task.CompletedTask; });
                await Screen.Answer(_app, alerts, ResStrings.SwitchEnvironment_Ttl, false);
                // After the refusal the switch goes back off and the view model still reports
                // production.
                Assert.True(await _app.WaitUntil((Func<bool>)(() => !training.IsToggled && viewModel.IsProductionEnvironment), 10));
                Assert.Equal("Prod", ApiService.Environment.EnvironmentName);

                // Confirmed: the environment is stored and the local data reset.
                await LocalStoreHandler.Instance.PutObject("SettingsTestMarker", "kept?");
                alerts = _app.Alerts.Count;
                await _app.OnMain(() => { Screen.Toggle(training, true); return Task.CompletedTask; });
                await Screen.Answer(_app, alerts, ResStrings.SwitchEnvironment_Ttl, true);
                // Up to 30 because the confirmed switch also resets the local data.
                Assert.True(await _app.WaitUntil((Func<bool>)(() => viewModel.IsTrainingEnvironment && !viewModel.IsProductionEnvironment), 30));
                Assert.Equal("Training", (await LocalStoreHandler.Instance.GetObject<EnvironmentModel>("SelectedEnvironment")).EnvironmentName);
                Assert.Null(await LocalStoreHandler.Instance.GetObject<string>("SettingsTestMarker"));

                // A restart starts with the built-in environment and reads the stored one back.
                ApiService.Environment = Constants.Environment;
                await _app.OnMain(() => UserManager.Instance.Initialize());
                Assert.Equal("Training", ApiService.Environment.EnvironmentName);
            }
            finally
            {
                await _app.OnMain(async () =>
                {
                    // Switches back to production and refreshes the view model's flags so they
                    // match it for the later tests.
                    await ApplicationManager.Instance.ChangeSelectedEnvironment(Constants.Environments["Prod"]);
                    viewModel.UpdateEnvFlags();
                });
                await _app.GoTo("///MapPage", "MapPage");
            }
        }
    }
}
