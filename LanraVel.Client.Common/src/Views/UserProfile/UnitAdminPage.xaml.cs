namespace LanraVel.Client.Common.Views.UserProfile;

using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Common.ViewModels.UserProfil;
using LanraVel.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnitAdminPage : ContentPage
    {
        public UnitAdminViewModel ViewModel { get; private set; }
        public UnitAdminPage()
        {
            InitializeComponent();
            ViewModel = CrossViewModelLocator.Instance.UnitAdminViewModel;
            BindingContext = ViewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // async void: an exception from InitAsync is not observed by a caller. Runs on every
            // appearance, so initialisation repeats.
            await ViewModel.InitAsync();
        }
        private void ServerUrlPickerSelectedIndexChanged(object sender, System.EventArgs e)
        {
            // SelectedItem is null when nothing is picked, as when InitAsync fills the list again;
            // a null key has no environment. The picker binding is OneTime, so this handler is the
            // only path back to the view model.
            if (ServerUrlPicker.SelectedItem == null)
                return;
            ViewModel.SelectedEnvironment = Constants.Environments[ServerUrlPicker.SelectedItem?.ToString()];
        }
    }
