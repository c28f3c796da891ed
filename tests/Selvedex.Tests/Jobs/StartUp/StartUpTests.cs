/*
 * Checks the app's state after the fixture started it, then its reactions to losing the server, to
 * sleep and resume, and to an error thrown in background work. The start test reads only what the
 * fixture recorded: the "[page] " lines in its output, the start page, the device at start, and
 * the singletons that the start filled. The other tests act on the running app through the
 * fixture's main-thread helpers. They stop and restart the fixture's server and poll with timeouts
 * in seconds, because the reactions under test run in the background.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using LanraVel.Client.Common;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Services;
using LanraVel.Client.Common.Services.Interfaces;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Common.ViewModels.Menu;
using LanraVel.Client.Common.Views.Navigation;
using LanraVel.Common;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.User;
using Selvedex.Tests.Support;
using Unit.Common.Model.Map;
using Xunit;

namespace Selvedex.Tests.Jobs.StartUp
{
    /// <summary>
    /// The start, the app's sleep and resume and its error reporting, on the
    /// app as MainActivity started it.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class StartUpTests
    {
        private readonly AppFixture _app;

        public StartUpTests(AppFixture app) => _app = app;

        [Fact]
        public async Task Start_shows_the_shell_on_the_map_then_sends_the_unregistered_device_to_the_register_page()
        {
            // "[page] " is 7 characters, so Substring(7) leaves the page's type name. The joined
            // list goes into the failure message.
            var pages = _app.Output.Where(l => l.StartsWith("[page] ")).Select(l => l.Substring(7)).ToList();
            Assert.True(pages.IndexOf(nameof(AppShell)) >= 0 && pages.IndexOf("MapPage") >= 0, string.Join(", ", pages));
            // IndexOf gives the first showing of each page. If the register page never appeared,
            // its index is -1 and the check fails.
            Assert.True(pages.IndexOf("MapPage") < pages.IndexOf("RegisterPage"), string.Join(", ", pages));
            Assert.Equal("RegisterPage", _app.StartPage);

            // The start's order of work has left each store and view model in place.
            var locator = CrossViewModelLocator.Instance;
            Assert.True(locator.ApplicationViewModel.IsInitialized);
            Assert.True(SimpleIoc.Default.GetInstance<IDatabaseService>().IsInitialized);
            Assert.NotNull(locator.MapViewModel);
            Assert.NotNull(locator.RegisterViewModel);
            Assert.Same(locator.AppShellViewModel, ((AppShell)Xamarin.Forms.Application.Current.MainPage).ViewModel);
            // The start must have stored the current data version under "LastVersion".
            Assert.Equal(Constants.DataVersion, await LocalStoreHandler.Instance.GetObject<int>("LastVersion"));
            Assert.Equal("Selvedex", locator.ApplicationViewModel.AppTitle);
            Assert.Equal("Selvedex", locator.MapViewModel.Title);
            Assert.True(App.IsOnline && App.IsRemoteReachable);

            // A first start makes a new device, kept in the local store, and the licence holds.
            Assert.Equal(AuthorizationStatus.New, _app.StartDevice.Status);
            // A new device has no server id yet, so its Id is Guid.Empty.
            Assert.Equal(Guid.Empty, _app.StartDevice.Id);
            Assert.False(string.IsNullOrEmpty(_app.StartDevice.UniqueDeviceIdentifier));
            Assert.Equal(_app.StartDevice.UniqueDeviceIdentifier, UserManager.Instance.MyDevice.UniqueDeviceIdentifier);
            Assert.False(UserManager.Instance.IsAuthenticated);
        }

        [Fact]
        public async Task Server_stopped_the_app_checks_again_after_10_s_and_goes_on_when_it_returns()
        {
            // The test starts on the map so it can check that losing the server does not move the
            // app.
            await _app.GoTo("///MapPage", "MapPage");
            _app.StopServer();
            // Replaced once the flag drops. If it stayed MaxValue, the interval check below would
            // give a negative value and fail.
            var unreachableSince = DateTime.MaxValue;
            try
            {
                // The check is started on the main thread but not awaited, so the test can watch
                // it while it runs.
                _ = _app.OnMain(() => ApplicationManager.Instance.CheckConnectivity());
                Assert.True(await _app.WaitUntil(() => !App.IsRemoteReachable, 10));
                // The 8–15 s interval below is measured from this moment.
                unreachableSince = DateTime.UtcNow;
                // Losing the server leaves the device's own online flag set.
                Assert.True(App.IsOnline);
                Assert.Equal("MapPage", _app.CurrentPage.GetType().Name);
            }
            finally
            {
                // Restarted in finally so later tests in the collection have a server.
                _app.StartServer();
            }

            // The next check finds the server and starts the sync, which sends the unregistered
            // device to the register page.
            Assert.True(await _app.WaitUntil(() => App.IsRemoteReachable && _app.CurrentPage?.GetType().Name == "RegisterPage", 15));
            // With the retry about 10 s after the drop, the sync then has time to reach the
            // register page. A flag seen at 0.2 s and a register page at 11 s gives about 10.8 s,
            // which is inside the 8–15 s range.
            Assert.InRange((DateTime.UtcNow - unreachableSince).TotalSeconds, 8, 15);
        }

        [Fact]
        public async Task Sleep_saves_the_map_extent_and_only_a_resume_after_more_than_20_s_checks_connectivity_again()
        {
            var mapViewModel = CrossViewModelLocator.Instance.MapViewModel;
            // On the map once what earlier tests set going has settled (a sync ends on the
            // register page).
            for (var tries = 0; tries < 5 && _app.CurrentPage?.GetType().Name != "MapPage"; tries++)
            {
                await _app.GoTo("///MapPage", "MapPage");
                await Task.Delay(1500);
            }
            // MinX 7.41, MinY 46.93, MaxX 7.47, MaxY 46.96.
            var extent = new MapExtent(7.41, 46.93, 7.47, 46.96);
            await _app.OnMain(() => mapViewModel.MapExtent = extent);

            _app.Sleep();
            // Polls the stored device for up to 10 s until both X bounds match the extent.
            Assert.True(await _app.WaitUntil(async () =>
            {
                var stored = await LocalStoreHandler.Instance.GetObject<DeviceModel>("MyDevice");
                return stored?.EnvelopeMinX == extent.MinX && stored.EnvelopeMaxX == extent.MaxX;
            }, 10), "the map extent is not saved on sleep");
            var saved = await LocalStoreHandler.Instance.GetObject<DeviceModel>("MyDevice");
            // The Y bounds are sorted before comparing, so only which two values were saved is
            // tested, not which field holds which.
            Assert.Equal(new[] { 46.93, 46.96 }, new[] { saved.EnvelopeMinY.Value, saved.EnvelopeMaxY.Value }.OrderBy(y => y));

            // Back within 20 s: no new check, the map stays.
            _app.Resume();
            // Waits 1.5 s for any navigation a check might start. The map must still be shown.
            await Task.Delay(1500);
            Assert.Equal("MapPage", _app.CurrentPage.GetType().Name);

            // Back after more than 20 s asleep: connectivity is checked again and the sync sends
            // the unregistered device to the register page.
            _app.Sleep();
            // The pause lets the sleep record its time before the test overwrites it.
            await Task.Delay(500);
            // Reads the private field _sleepDate by reflection. If the field is renamed, GetField
            // returns null and SetValue throws.
            var sleepDate = typeof(ApplicationViewModel).GetField("_sleepDate", BindingFlags.Instance | BindingFlags.NonPublic);
            await _app.OnMain(() =>
            {
                // Puts the sleep 21 s in the past, past the 20 s limit, without the test having to
                // wait that long.
                sleepDate.SetValue(CrossViewModelLocator.Instance.ApplicationViewModel, DateTime.Now.AddSeconds(-21));
                return true;
            });
            _app.Resume();
            Assert.True(await _app.WaitUntil(() => _app.CurrentPage?.GetType().Name == "RegisterPage", 15));
        }

        [Fact]
        public async Task An_error_in_the_apps_work_reaches_AppCenter_and_the_dialog_listener_shows_it()
        {
            // Only alerts raised after this count are searched.
            var alertsBefore = _app.Alerts.Count;

            await _app.OnMain(() => TaskHelper.RunSafe(() => throw new InvalidOperationException("Survey file unreadable")));

            var alert = await _app.WaitForAlert(alertsBefore, "Survey file unreadable");
            Assert.NotNull(alert);
            // Answers the dialog so the code waiting on it can go on.
            alert.SetResult(true);
            // The crash report must appear in the output as a line starting "Crashes: error" with
            // the exception's message.
            Assert.Contains(_app.Output, l => l.StartsWith("Crashes: error") && l.Contains("Survey file unreadable"));
        }
    }
}
