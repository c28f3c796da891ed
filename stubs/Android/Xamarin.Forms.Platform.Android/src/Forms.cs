// Stands in for Xamarin.Forms.Platform.Android's Forms.Init: it gives Xamarin.Forms its platform
// services (the main looper as main thread, timers, a ticker, named sizes, the app's assemblies), the
// device info and the system resources, and registers the renderers that [ExportRenderer] names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            // This stub always uses Phone, unlike Xamarin.Forms on Android, which picks Tablet
            // when the screen's smallest width is at least 600 dp.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }

        private sealed class AndroidPlatformServices : IPlatformServices
        {
            private static readonly HttpClient Client = new HttpClient();
            private readonly Handler _handler = new Handler(Looper.MainLooper);
            private Assembly[] _assemblies;

            public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

            /// <summary>
            /// This stub always returns Light, whereas Xamarin.Forms on Android follows the
            /// system's night mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => _handler.Post(action);

            public Ticker CreateTicker() => new AndroidTicker();

            /// <summary>The assemblies of the app's package: every one beside the app, loaded.</summary>
            public Assembly[] GetAssemblies()
            {
                if (_assemblies == null)
                {
                    foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                    {
                        try
                        {
                            Assembly.Load(AssemblyName.GetAssemblyName(file));
                        }
                        catch (Exception)
                        {
                            // Not a managed assembly, or one this runtime can't load: not part of the app.
                        }
                    }

                    _assemblies = AppDomain.CurrentDomain.GetAssemblies();
                }

                return _assemblies;
            }

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                {
                    return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
                }
            }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Body: return 16;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Header: return 96;
                    case NamedSize.Title: return 24;
                    case NamedSize.Subtitle: return 16;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                var response = await Client.GetAsync(uri, cancellationToken);
                return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync() : null;
            }

            public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorage();

            /// <summary>The stand-in device has no browser: it prints the address it was asked to open.</summary>
            public void OpenUriAction(Uri uri) => Console.WriteLine($"[open] {uri}");

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                var ms = (long)interval.TotalMilliseconds;
                void Tick()
                {
                    if (callback())
                    {
                        _handler.PostDelayed(Tick, ms);
                    }
                }

                _handler.PostDelayed(Tick, ms);
            }

            public void QuitApplication() => Looper.MainLooper.Quit();

            /// <summary>There are no native views here, so a view has no native size of its own.</summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);
        }

        /// <summary>Signals animations about 60 times a second on the main looper while they run.</summary>
        private sealed class AndroidTicker : Ticker
        {
            private Timer _timer;
            private readonly Handler _handler = new Handler(Looper.MainLooper);

            protected override void EnableTimer()
            {
                var start = System.Environment.TickCount64;
                _timer = new Timer(_ => _handler.Post(() => SendSignals(System.Environment.TickCount64 - start)), null, 0, 16);
            }

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        private sealed class AndroidDeviceInfo : DeviceInfo
        {
            /// <summary>
            /// These are fixed values here, whereas Xamarin.Forms on Android reads the display's
            /// metrics. The scaled size works out to 1080 / 2.625 ≈ 411.4 by 1920 / 2.625 ≈ 731.4
            /// units.
            /// </summary>
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 1920 / ScalingFactor);
            public override double ScalingFactor => 2.625;
        }

        /// <summary>The app's files folder under the stand-in device's folder (SELVEDEX_DEVICE_DIR, by default ~/.selvedex/device).</summary>
        private sealed class IsolatedStorage : IIsolatedStorageFile
        {
            private static string Root
            {
                get
                {
                    var deviceDir = System.Environment.GetEnvironmentVariable("SELVEDEX_DEVICE_DIR");
                    var root = Path.Combine(string.IsNullOrEmpty(deviceDir) ? Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".selvedex", "device") : deviceDir, "files");
                    Directory.CreateDirectory(root);
                    return root;
                }
            }

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(Path.Combine(Root, path));
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Path.Combine(Root, path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Path.Combine(Root, path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Path.Combine(Root, path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            {
                return Task.FromResult<Stream>(new FileStream(Path.Combine(Root, path), mode, access, share));
            }
        }

        /// <summary>The styles that Device.Styles names, at Android's text sizes.</summary>
        private sealed class ResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                return new ResourceDictionary
                {
                    [Device.Styles.TitleStyleKey] = TextStyle(24),
                    [Device.Styles.SubtitleStyleKey] = TextStyle(16),
                    [Device.Styles.BodyStyleKey] = TextStyle(16),
                    [Device.Styles.CaptionStyleKey] = TextStyle(12),
                    [Device.Styles.ListItemTextStyleKey] = TextStyle(16),
                    [Device.Styles.ListItemDetailTextStyleKey] = TextStyle(14),
                };
            }

            private static Style TextStyle(double fontSize)
            {
                return new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = fontSize } } };
            }
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}
