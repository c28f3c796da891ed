/*
 * Tests the admin page and the local data reset on a device that the fixture stores as an approved
 * admin device. OpenAsAdmin stores that device, navigates to UnitAdminPage and waits until its
 * view model shows the device's id. The tests then act on the page through Click and the Screen
 * helpers on the main thread, and answer confirmation alerts through Screen.Answer, counting from
 * a recorded alert count. Each test restores the environment and debug flags in a finally through
 * Restore, and the ones that reset or end the app also navigate back to the map page.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using LanraVel.Client.Common.Domain;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Domain.Manager.Files;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Services;
using LanraVel.Client.Common.Services.Interfaces;
using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Common.Views.Form.Factory;
using LanraVel.Client.Common.Views.UserProfile;
using LanraVel.Common;
using LanraVel.Common.Model.Authentication;
using LanraVel.Common.Model.Common;
using LanraVel.Common.Model.User;
using Selvedex.Tests.Jobs.Help;
using Selvedex.Tests.Support;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Selvedex.Tests.Jobs.Settings
{
    /// <summary>
    /// The admin page and the reset of the local data, for a device whose user is an
    /// admin: the test's own setup stores that device, as an approved device holds it.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class AdminTests
    {
        private readonly AppFixture _app;

        public AdminTests(AppFixture app) => _app = app;

        /// <summary>
        /// Reads the environment that the local store keeps under "SelectedEnvironment",
        /// independent of the one ApiService is using.
        /// </summary>
        private static Task<EnvironmentModel> StoredEnvironment() => LocalStoreHandler.Instance.GetObject<EnvironmentModel>("SelectedEnvironment");

        /// <summary>
        /// isAdmin false stores the same device without admin rights, for the delete user check.
        /// </summary>
        private async Task<UnitAdminPage> OpenAsAdmin(bool isAdmin = true)
        {
            await _app.StoreApprovedDevice(isAdmin);
            await _app.GoTo("//" + NavigationPages.UnitAdminPage, nameof(UnitAdminPage));
            var page = (UnitAdminPage)_app.CurrentPage;
            // Matching DeviceId shows the view model has loaded this device, not just that the
            // page is shown.
            Assert.True(await _app.WaitUntil(() => page.ViewModel.DeviceId == UserManager.Instance.MyDevice.UniqueDeviceIdentifier), "the admin page is not loaded");
            return page;
        }

        /// <summary>
        /// Finds the page's button by its text and raises Clicked on the main thread, as a tap
        /// would.
        /// </summary>
        private Task Click(Page page, string text) => _app.OnMain(() => { Screen.Button(page, text).SendClicked(); return Task.CompletedTask; });

        /// <summary>The environment the tests started with, back in the store and in use, and no debug flags.</summary>
        private Task Restore() => _app.OnMain(async () =>
        {
            // The flags are cleared in FormFactory and on the device and then saved, because the
            // first test leaves them stored on the device.
            await ApplicationManager.Instance.ChangeSelectedEnvironment(Constants.Environment);
            FormFactory.DebugUi = FormFactory.DebugAllFields = false;
            UserManager.Instance.MyDevice.DebugUi = UserManager.Instance.MyDevice.DebugAllFields = false;
            await UserManager.Instance.SaveUserAndDevice();
        });

        [Fact]
        public async Task Admin_page_saves_the_debug_flags_and_a_new_environment_only_after_confirming_the_reset()
        {
            try
            {
                var page = await OpenAsAdmin();
                var viewModel = page.ViewModel;
                Assert.Equal(UserManager.Instance.MyDevice.UserId.ToString(), viewModel.UserId);
                // The switches are used by their order on the page: the first drives DebugUi and
                // the second DebugAllFields, as the assertions below show.
                var switches = Screen.All<Switch>(page).ToList();

                // Flags alone are saved at once, on the device and in the form factory.
                var alerts = _app.Alerts.Count;
                await _app.OnMain(() => { Screen.Toggle(switches[0], true); return Task.CompletedTask; });
                await Click(page, "Save");
                // The device in the local store is polled, since the save completes after the
                // click returns.
                Assert.True(await _app.WaitUntil(async () => (await LocalStoreHandler.Instance.GetObject<DeviceModel>("MyDevice")).DebugUi, 10));
                Assert.True(FormFactory.DebugUi);
                // An unchanged alert count shows that saving flags alone asks nothing.
                Assert.Equal(alerts, _app.Alerts.Count);

                // Another environment asks first; cancelled, neither it nor the flags are saved.
                await _app.OnMain(() =>
                {
                    Screen.Toggle(switches[1], true);
                    return Screen.All<Picker>(page).Single().SelectedItem = "Training";
                });
                await Click(page, "Save");
                await Screen.Answer(_app, alerts, "All smartphone data will be cleared", false);
                await Task.Delay(500);
                // The refusal keeps both the environment and the second flag unsaved: the flags
                // are only stored together with the confirmed environment.
                Assert.Equal("Prod", ApiService.Environment.EnvironmentName);
                Assert.False(FormFactory.DebugAllFields || UserManager.Instance.MyDevice.DebugAllFields);

                // Confirmed: the environment is kept, the data reset, and the flags saved on the new device.
                alerts = _app.Alerts.Count;
                // Saves again with the picker and switch left as they were, this time confirming
                // the reset.
                await Click(page, "Save");
                await Screen.Answer(_app, alerts, "All smartphone data will be cleared", true);
                // The reset replaces the stored device, so during the wait the record can be
                // missing; the null-conditional and the comparison with true keep polling through
                // that.
                Assert.True(await _app.WaitUntil(async () => (await LocalStoreHandler.Instance.GetObject<DeviceModel>("MyDevice"))?.DebugAllFields == true, 30));
                Assert.Equal("Training", (await StoredEnvironment()).EnvironmentName);
                Assert.Equal("Training", ApiService.Environment.EnvironmentName);
                // The reset ends the session as well as switching the environment.
                Assert.False(UserManager.Instance.IsAuthenticated);
                Assert.True(FormFactory.DebugAllFields);

                // Opened again with Training stored, flags alone are still saved without asking.
                page = await OpenAsAdmin();
                // Toggling to the opposite of the current value guarantees a change to save,
                // whatever state the reset left.
                var debugUi = !page.ViewModel.DebugUi;
                alerts = _app.Alerts.Count;
                await _app.OnMain(() => { Screen.Toggle(Screen.All<Switch>(page).First(), debugUi); return Task.CompletedTask; });
                await Click(page, "Save");
                Assert.True(await _app.WaitUntil(async () => (await LocalStoreHandler.Instance.GetObject<DeviceModel>("MyDevice")).DebugUi == debugUi, 10));
                Assert.Equal(alerts, _app.Alerts.Count);
            }
            finally
            {
                // Runs even when an assertion fails, so later tests start from the built-in
                // environment without debug flags.
                await Restore();
            }
        }

        [Fact]
        public async Task Reset_wipes_stores_files_and_database_keeps_the_environment_and_the_app_starts_over()
        {
            var database = SimpleIoc.Default.GetInstance<IDatabaseService>();
            // A fresh folder under Media, so only this test's file decides whether the reset
            // removed media.
            var media = Path.Combine(FileSystem.AppDataDirectory, "Media", Guid.NewGuid().ToString());
            try
            {
                var page = await OpenAsAdmin();
                await _app.OnMain(async () =>
                {
                    // Switching to Training first lets the end of the test check that the reset
                    // keeps the selected environment.
                    await ApplicationManager.Instance.ChangeSelectedEnvironment(Constants.Environments["Training"]);
                    await LocalStoreHandler.Instance.PutObject("AdminTestMarker", "wiped?");
                    await database.InsertAsync(new SelvedexObjectSummary { Id = Guid.NewGuid(), FormDefinitionId = Guid.NewGuid(), Name = "Reset me" });
                });
                Directory.CreateDirectory(media);
                File.WriteAllText(Path.Combine(media, "note.txt"), "wiped?");

                // A download waiting for its next try (as after a failed one) must not hold the reset up.
                var waiting = new DownloadTask.DownloadQueueItem { FormDataId = Guid.NewGuid(), FormDataFieldIds = { Guid.NewGuid() }, RetryCounter = 1 };
                await _app.OnMain(async () =>
                {
                    // AddToQueue is not public, so it is called through reflection on the
                    // singleton and its returned Task is awaited; if its name or parameters
                    // change, GetMethod yields null and the test fails here.
                    await (Task)typeof(DownloadTask).GetMethod("AddToQueue", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(DownloadTask.Instance, new object[] { waiting });
                    await DownloadTask.Instance.WakeUpProcessingTasks();
                });
                // Kept to check below that the refusal leaves the device record untouched and the
                // reset replaces it.
                var device = UserManager.Instance.MyDevice;

                // Answered no: nothing happens.
                var alerts = _app.Alerts.Count;
                await Click(page, ResStrings.ResetSmartphoneData_Btn);
                await Screen.Answer(_app, alerts, ResStrings.ResetData_Msg, false);
                await Task.Delay(500);
                Assert.Same(device, UserManager.Instance.MyDevice);
                Assert.True(Directory.Exists(media));

                alerts = _app.Alerts.Count;
                await Click(page, ResStrings.ResetSmartphoneData_Btn);
                await Screen.Answer(_app, alerts, ResStrings.ResetData_Msg, true);

                // The app starts over with a new device record and, without the licence, lands on the register page.
                Assert.True(await _app.WaitUntil(() => UserManager.Instance.MyDevice != null && UserManager.Instance.MyDevice != device
                    && CrossViewModelLocator.Instance.ApplicationViewModel.IsInitialized && _app.CurrentPage?.GetType().Name == "RegisterPage", 30));
                Assert.False(UserManager.Instance.IsAuthenticated);
                // The new record has a new user but the same UniqueDeviceIdentifier, so the reset
                // gives the device a fresh start under its old identity.
                Assert.NotEqual(device.UserId, UserManager.Instance.MyDevice.UserId);
                Assert.Equal(device.UniqueDeviceIdentifier, UserManager.Instance.MyDevice.UniqueDeviceIdentifier);
                // The store key, the media folder and the database rows are gone, while the
                // selected environment survives.
                Assert.Null(await LocalStoreHandler.Instance.GetObject<string>("AdminTestMarker"));
                Assert.False(Directory.Exists(media));
                Assert.Empty(await database.GetAllIds<SelvedexObjectSummary>());
                Assert.Equal("Training", (await StoredEnvironment()).EnvironmentName);
            }
            finally
            {
                await Restore();
                await _app.GoTo("///MapPage", "MapPage");
            }
        }

        [Fact]
        public async Task Delete_user_is_for_admins_only_and_deletes_it_on_the_server_then_wipes_and_ends_the_app()
        {
            // The server keeps its data as JSON files under the fixture's ServerDataDir, so the
            // test reads them directly to see what the server knows.
            var serverUsers = Path.Combine(_app.ServerDataDir, "store", "users.json");
            try
            {
                // The server knows the device's user from a registration request (this one, or an
                // earlier one whose user the device keeps).
                await _app.OnMain(() => UserManager.Instance.RegisterOrUpdate(new RegistrationRequest
                {
                    DeviceInfo = UserManager.Instance.DeviceInfo,
                    Mail = "admin.user@example.org",
                    Name = "Admin",
                }));
                // The registration must have linked the device to a real user, and that user must
                // be in the server's users.json.
                var serverUser = ServerUserOfDevice();
                Assert.NotEqual(Guid.Empty, serverUser);
                Assert.Contains(serverUser.ToString(), File.ReadAllText(serverUsers));

                // Not an admin: the command does nothing.
                var page = await OpenAsAdmin(isAdmin: false);
                var alerts = _app.Alerts.Count;
                // The command is executed directly; no new alert within 500 ms means a non-admin
                // gets no confirmation and nothing starts.
                await _app.OnMain(() => { page.ViewModel.DeleteUserCommand.Execute(null); return Task.CompletedTask; });
                await Task.Delay(500);
                Assert.Equal(alerts, _app.Alerts.Count);

                page = await OpenAsAdmin();
                // Catches the exception the app throws to end itself, which would otherwise stop
                // the test run.
                var appEnd = new AppEnd();
                await _app.OnMain(() => appEnd.Run(() => Screen.Button(page, "Delete my user (and its data)").SendClicked()));
                // alerts still holds the count from the non-admin step, which raised none, so only
                // the new confirmation is matched.
                await Screen.Answer(_app, alerts, "delete your user from server", true);

                Assert.True(await _app.WaitUntil(() => appEnd.Exception != null, 30), "the app is not ended");
                // The message identifies the deliberate end of the app after the deletion, not
                // some other failure.
                Assert.Equal("Crash app for restart", appEnd.Exception.Message);
                // The user is gone from the server's users.json, and both the server's device
                // entry and the local device are unlinked from any user.
                Assert.DoesNotContain(serverUser.ToString(), File.ReadAllText(serverUsers));
                Assert.Equal(Guid.Empty, ServerUserOfDevice());
                Assert.Equal(Guid.Empty, UserManager.Instance.MyDevice.UserId);
                Assert.False(UserManager.Instance.IsAuthenticated);
            }
            finally
            {
                await Restore();
                await _app.GoTo("///MapPage", "MapPage");
            }
        }

        /// <summary>The user the server links this device to, as its store keeps it.</summary>
        private Guid ServerUserOfDevice()
        {
            // Takes the entry keyed by this device's UniqueDeviceIdentifier and reads its userId
            // property, matched without regard to case; GetProperty throws if the device is
            // unknown, Single if the property is missing or repeated.
            using var devices = JsonDocument.Parse(File.ReadAllText(Path.Combine(_app.ServerDataDir, "store", "devices.json")));
            var device = devices.RootElement.GetProperty(UserManager.Instance.MyDevice.UniqueDeviceIdentifier);
            return device.EnumerateObject().Where(p => p.Name.Equals("userId", StringComparison.OrdinalIgnoreCase)).Select(p => p.Value.GetGuid()).Single();
        }

        /// <summary>
        /// Stands where Android would catch what the app throws to end itself: work started under
        /// it runs on the main thread, and what it lets escape is kept instead of ending the test run.
        /// </summary>
        private sealed class AppEnd : SynchronizationContext
        {
            /// <summary>
            /// Captured when AppEnd is constructed, on the main thread inside OnMain, so
            /// continuations can be sent back there.
            /// </summary>
            private readonly SynchronizationContext _main = Android.App.Application.SynchronizationContext;

            public Exception Exception { get; private set; }

            /// <summary>
            /// Installs this context only while action runs, so awaits inside capture it, and puts
            /// the previous one back even if action throws; the returned Task is already complete
            /// because the action runs synchronously.
            /// </summary>
            public Task Run(Action action)
            {
                var previous = Current;
                SetSynchronizationContext(this);
                try
                {
                    action();
                }
                finally
                {
                    SetSynchronizationContext(previous);
                }
                return Task.CompletedTask;
            }

            /// <summary>
            /// An async void method that throws hands its exception to its context through Post, so
            /// a failing continuation lands here. Each posted callback runs on the main context
            /// under this context again, so later continuations also come back here, and what
            /// escapes is stored in Exception, keeping only the latest.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) => _main.Post(s =>
            {
                try
                {
                    Run(() => d(s));
                }
                catch (Exception e)
                {
                    Exception = e;
                }
            }, state);
        }
    }
}
