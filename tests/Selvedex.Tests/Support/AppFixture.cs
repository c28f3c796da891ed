using System;
using System.Collections.Generic;
using System.Globalization;
using Process = System.Diagnostics.Process;
using ProcessStartInfo = System.Diagnostics.ProcessStartInfo;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Environment = System.Environment;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Services;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.User;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using Xunit.Sdk;

namespace Selvedex.Tests.Support
{
    /// <summary>
    /// The job tests share one started app: it is full of singletons and statics, so there is one
    /// per test run, and its tests run one at a time, after the tests that run in parallel.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    [ResetApp]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
        public const string Name = "App";
    }

    /// <summary>Each test of the App collection starts from the app reset (AppFixture.Reset).</summary>
    internal sealed class ResetAppAttribute : BeforeAfterTestAttribute
    {
        public override void Before(MethodInfo methodUnderTest) => Task.Run(() => AppFixture.Current.Reset()).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Starts the server stand-in on a free local port and the app as Android does (the activity
    /// marked MainLauncher, created and taken through OnCreate, OnStart and OnResume on its own
    /// main thread), each with a fresh temporary folder; waits until the start has settled. Keeps
    /// what the app prints and the alerts it shows.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        private readonly Instrumentation _instrumentation = new Instrumentation();
        private readonly Handler _main = new Handler(Looper.MainLooper);
        private readonly List<string> _output = new List<string>();
        private readonly List<AlertArguments> _alerts = new List<AlertArguments>();
        private readonly List<Exception> _crashes = new List<Exception>();
        private readonly TextWriter _console = Console.Out;
        private readonly string _root = Path.Combine(Path.GetTempPath(), "selvedex-tests-" + Guid.NewGuid().ToString("N"));
        private readonly (CultureInfo, CultureInfo, CultureInfo) _startCulture;
        private Process _server;

        public AppFixture()
        {
            DeviceDir = Directory.CreateDirectory(Path.Combine(_root, "device")).FullName;
            ServerDataDir = Directory.CreateDirectory(Path.Combine(_root, "server")).FullName;
            ServerUrl = $"http://127.0.0.1:{FreePort()}";
            Environment.SetEnvironmentVariable("SELVEDEX_DEVICE_DIR", DeviceDir);
            Environment.SetEnvironmentVariable("SELVEDEX_SERVER_URL", ServerUrl);
            Console.SetOut(TextWriter.Synchronized(new OutputRecorder(this)));
            StartServer();

            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) =>
            {
                lock (_alerts)
                    _alerts.Add(alert);
            });
            // An exception thrown on the main thread would end the app, and with it every test
            // after it: it is kept and printed, and the main thread goes on.
            new Thread(() =>
            {
                Looper.PrepareMainLooper();
                while (true)
                {
                    try
                    {
                        Looper.Loop();
                        return;
                    }
                    catch (Exception e)
                    {
                        lock (_crashes)
                            _crashes.Add(e);
                        Console.WriteLine($"[crash] {e}");
                    }
                }
            }) { IsBackground = true, Name = "main" }.Start();

            var launcherType = Assembly.Load("LanraVel.Client.Droid").GetTypes()
                .Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Activity = (Activity)Activator.CreateInstance(launcherType);
            var created = new TaskCompletionSource<bool>();
            _main.Post(() =>
            {
                try
                {
                    _instrumentation.CallActivityOnCreate(Activity, null);
                    _instrumentation.CallActivityOnStart(Activity);
                    _instrumentation.CallActivityOnResume(Activity);
                    created.SetResult(true);
                }
                catch (Exception e)
                {
                    created.SetException(e);
                }
            });
            created.Task.Wait();

            // The start has settled once the first connectivity check has sent the unregistered
            // device to the register page; a test that expects it says so itself.
            WaitUntil(() => Shell.Current?.CurrentPage?.GetType().Name == "RegisterPage", 60).Wait();
            StartPage = CurrentPage?.GetType().Name;
            StartDevice = LocalStoreHandler.Instance.GetObject<DeviceModel>("MyDevice").Result;
            _startCulture = (CultureInfo.DefaultThreadCurrentCulture, CultureInfo.DefaultThreadCurrentUICulture, ResStrings.Culture);
            Current = this;
        }

        /// <summary>The started app, for the reset before each test.</summary>
        internal static AppFixture Current { get; private set; }

        /// <summary>The page shown once the start had settled.</summary>
        public string StartPage { get; }

        /// <summary>The device as the start left it in the local store.</summary>
        public DeviceModel StartDevice { get; }

        public Activity Activity { get; }

        public string DeviceDir { get; }

        public string ServerDataDir { get; }

        public string ServerUrl { get; }

        /// <summary>The lines the app and the stand-ins have printed so far.</summary>
        public List<string> Output
        {
            get
            {
                lock (_output)
                    return _output.ToList();
            }
        }

        /// <summary>The alerts shown so far; a test answers one with SetResult.</summary>
        public List<AlertArguments> Alerts
        {
            get
            {
                lock (_alerts)
                    return _alerts.ToList();
            }
        }

        /// <summary>The exceptions thrown on the main thread so far (each would have ended the app).</summary>
        public List<Exception> Crashes
        {
            get
            {
                lock (_crashes)
                    return _crashes.ToList();
            }
        }

        public Page CurrentPage => OnMain(() => Shell.Current?.CurrentPage).Result;

        /// <summary>Runs on the main thread (at once when already on it) and hands back the result.</summary>
        public Task<T> OnMain<T>(Func<T> func) =>
            Looper.MainLooper.IsCurrentThread ? Task.FromResult(func()) : Device.InvokeOnMainThreadAsync(func);

        public Task<T> OnMain<T>(Func<Task<T>> func) => Device.InvokeOnMainThreadAsync(func);

        public Task OnMain(Func<Task> func) => Device.InvokeOnMainThreadAsync(func);

        /// <summary>Checks the condition on the main thread every 100 ms until it holds or the time is up.</summary>
        public async Task<bool> WaitUntil(Func<bool> condition, double seconds = 30)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!await Device.InvokeOnMainThreadAsync(condition))
            {
                if (DateTime.UtcNow > end)
                    return false;
                await Task.Delay(100);
            }
            return true;
        }

        public async Task<bool> WaitUntil(Func<Task<bool>> condition, double seconds = 30)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!await Device.InvokeOnMainThreadAsync(condition))
            {
                if (DateTime.UtcNow > end)
                    return false;
                await Task.Delay(100);
            }
            return true;
        }

        /// <summary>Waits for an alert shown after the given count whose title or message holds the text.</summary>
        public async Task<AlertArguments> WaitForAlert(int shownBefore, string text, double seconds = 30)
        {
            AlertArguments found = null;
            await WaitUntil(() => (found = Alerts.Skip(shownBefore).FirstOrDefault(a =>
                (a.Title?.Contains(text) ?? false) || (a.Message?.Contains(text) ?? false))) != null, seconds);
            return found;
        }

        /// <summary>Goes to a Shell route as the flyout does, and waits until the page is shown.</summary>
        public async Task GoTo(string route, string pageName)
        {
            await OnMain(() => NavigationManager.GoToAsync(route));
            Assert.True(await WaitUntil(() => CurrentPage?.GetType().Name == pageName), $"{pageName} is not shown");
        }

        /// <summary>The app goes to the background: the activity is paused and stopped (the app's sleep).</summary>
        public void Sleep() => _main.Post(() =>
        {
            _instrumentation.CallActivityOnPause(Activity);
            _instrumentation.CallActivityOnStop(Activity);
        });

        /// <summary>The app comes back: the activity is started and resumed again (the app's resume).</summary>
        public void Resume() => _main.Post(() =>
        {
            _instrumentation.CallActivityOnStart(Activity);
            _instrumentation.CallActivityOnResume(Activity);
        });

        /// <summary>
        /// The device becomes an approved one, as the server's answer to an approved device holds
        /// it, imported through the app's own UserManager: the licence is granted in this test's
        /// setup only, never by the server.
        /// </summary>
        public Task<DeviceModel> StoreApprovedDevice(bool isAdmin = false) => OnMain(async () =>
        {
            var user = new UserModel
            {
                Mail = "field.user@example.org",
                Name = "Field office",
                IsAdmin = isAdmin,
                IsBlocked = false,
                Mandants = new List<MandantModel> { new MandantModel { Name = "Field office" } },
            };
            var device = new DeviceModel
            {
                Id = Guid.NewGuid(),
                UniqueDeviceIdentifier = UserManager.Instance.MyDevice.UniqueDeviceIdentifier,
                Status = AuthorizationStatus.Authenticated,
                UserId = user.Id,
                User = user,
            };
            await UserManager.Instance.ImportServerVersion(device);
            return UserManager.Instance.MyDevice;
        });

        /// <summary>
        /// Takes the app back to where each test starts, whatever the test before left: no alert
        /// waiting for an answer, no sync starting, the device not approved (as the start left
        /// it), the start's language, and the shell's map page with nothing pushed on it.
        /// </summary>
        public async Task Reset()
        {
            DeclineOpenAlerts();
            var syncing = typeof(ApplicationManager).GetField("_isStartingSyncing", BindingFlags.Instance | BindingFlags.NonPublic);
            await WaitUntil(() => !(bool)syncing.GetValue(ApplicationManager.Instance));
            await OnMain(async () =>
            {
                if (UserManager.Instance.IsAuthenticated)
                    await UserManager.Instance.ImportServerVersion(new DeviceModel
                    {
                        Id = StartDevice.Id,
                        UniqueDeviceIdentifier = StartDevice.UniqueDeviceIdentifier,
                        Status = StartDevice.Status,
                        UserId = StartDevice.UserId,
                        User = new UserModel { Id = StartDevice.UserId },
                    });
                (CultureInfo.DefaultThreadCurrentCulture, CultureInfo.DefaultThreadCurrentUICulture, ResStrings.Culture) = _startCulture;
                var navigation = Shell.Current.Navigation;
                while (navigation.ModalStack.Count > 0)
                    await navigation.PopModalAsync(false);
                if (navigation.NavigationStack.Count > 1)
                    await navigation.PopToRootAsync(false);
            });
            if (CurrentPage?.GetType().Name != "MapPage")
                await GoTo("///MapPage", "MapPage");
            DeclineOpenAlerts();
        }

        private void DeclineOpenAlerts()
        {
            foreach (var alert in Alerts.Where(a => !a.Result.Task.IsCompleted))
                alert.SetResult(false);
        }

        public void StartServer()
        {
            var config = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)));
            var tfm = Path.GetFileName(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var dll = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "..", "stubs", "Server", "bin", config, tfm, "Selvedex.Server.dll"));
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                ArgumentList = { dll, "--urls", ServerUrl },
                WorkingDirectory = Path.GetDirectoryName(dll),
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.Environment["SELVEDEX_SERVER_DATA"] = ServerDataDir;
            var printed = new StringBuilder();
            _server = Process.Start(start);
            _server.OutputDataReceived += (s, e) => { lock (printed) printed.AppendLine(e.Data); };
            _server.ErrorDataReceived += (s, e) => { lock (printed) printed.AppendLine(e.Data); };
            _server.BeginOutputReadLine();
            _server.BeginErrorReadLine();

            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(2) })
            {
                for (var end = DateTime.UtcNow.AddSeconds(60); DateTime.UtcNow < end && !_server.HasExited; Thread.Sleep(200))
                {
                    try
                    {
                        if (client.GetStringAsync(ServerUrl + "/LanraVel.Server.WebApi.Mobile/api/App/CheckIsAlive").Result == "true")
                            return;
                    }
                    catch (AggregateException)
                    {
                        // Not listening yet.
                    }
                }
            }
            lock (printed)
                throw new InvalidOperationException($"The server stand-in ({dll}) did not answer CheckIsAlive:\n{printed}");
        }

        public void StopServer()
        {
            if (_server == null)
                return;
            _server.Kill(true);
            _server.WaitForExit();
            _server.Dispose();
            _server = null;
        }

        public void Dispose()
        {
            StopServer();
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            Console.SetOut(_console);
            try
            {
                Directory.Delete(_root, true);
            }
            catch (IOException)
            {
                // The app still holds its database files open.
            }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Passes what is printed on to the console and keeps it line by line.</summary>
        private sealed class OutputRecorder : TextWriter
        {
            private readonly AppFixture _fixture;
            private readonly StringBuilder _line = new StringBuilder();

            public OutputRecorder(AppFixture fixture) => _fixture = fixture;

            public override Encoding Encoding => _fixture._console.Encoding;

            public override void Write(char value)
            {
                _fixture._console.Write(value);
                if (value == '\n')
                {
                    lock (_fixture._output)
                        _fixture._output.Add(_line.ToString().TrimEnd('\r'));
                    _line.Clear();
                }
                else
                {
                    _line.Append(value);
                }
            }
        }
    }
}
