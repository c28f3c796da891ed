/*
 * Sets up and runs the Xamarin.Forms application. The constructor waits for the app language to be
 * set, starts the view model locator, registers the third-party UI libraries, loads the XAML and
 * shows the shell. The static members expose the running instance and pass the connectivity flags
 * through to the shared application view model. Sleep and resume events are handed to that view
 * model.
 */
using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Common.Views.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common
{
    using LanraVel.Client.Common.Domain.Manager;
    using LanraVel.Client.Common.Services;
    using System.Threading.Tasks;
    using Syncfusion.Licensing;
    using Xamarin.Forms.Svg;

    public partial class App : Application
    {
        public static App Current { get; private set; }

        /// <summary>
        /// Looked up from the locator singleton on every access, not cached here.
        /// </summary>
        public static ApplicationViewModel ViewModel => CrossViewModelLocator.Instance.ApplicationViewModel;

        /// <summary>
        /// Holds no state of its own; reads and writes go to the view model.
        /// </summary>
        public static bool IsOnline
        {
            get => ViewModel.IsOnline;
            set => ViewModel.IsOnline = value;
        }

        public static bool IsRemoteReachable
        {
            get => ViewModel.IsRemoteReachable;
            set => ViewModel.IsRemoteReachable = value;
        }

        public App()
        {
            // First initializing culture service, then the database, then the rest
            Task.Run(async () => { await CultureService.InitLanguageInApp(); }).Wait();
            // Runs only after the blocking language wait above.
            CrossViewModelLocator.Instance.InitAsync();

            ///
            /// Syncfusion
            ///
            SyncfusionLicenseProvider.RegisterLicense("SYNCFUSION_LICENSE_KEY");

            ///
            /// Tabs with Indicators
            ///
            Sharpnado.Tabs.Initializer.Initialize(loggerEnable: false, debugLogEnable: false);

            ///
            /// Shadows
            /// 
            Sharpnado.Shades.Initializer.Initialize(loggerEnable: false, false);

            InitializeComponent();

            SvgImageSource.RegisterAssembly();

            // Set before the shell is built, so the shell's constructor can already read
            // App.Current.
            Current = this;
            MainPage = new AppShell();
        }

        protected override void OnStart()
        {
            ThemeManager.SetTheme();
        }

        /// <summary>
        /// The view model finishes its sleep work before the base call.
        /// </summary>
        protected override async void OnSleep()
        {
            await ViewModel.OnSleep();
            base.OnSleep();
        }

        /// <summary>
        /// The base resume runs before the view model's resume work.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();
            await ViewModel.OnResume();
        }
    }
}
