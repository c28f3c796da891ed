/*
 * Shows the observation list, bound to the view model that the cross view model locator provides,
 * and reloads it each time the page appears. Tapping a row opens that object's form page behind a
 * busy indicator and then clears the selection. Search text changes are debounced so that the list
 * reloads only once typing pauses for a second.
 */
using System.Threading.Tasks;
using LanraVel.Client.Common.Domain;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Common.ViewModels.List;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.List
{
    /// <summary>
    /// Observations List page
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ObservationsListPage : SelvedexBasePage, ISelvedexPage<ObservationListViewModel>
    {
        /// <summary>
        /// Number of search delays still running; it reaches zero only when the latest keystroke's
        /// delay has ended.
        /// </summary>
        private int _isTypingCount;

        /// <inheritdoc />
        public INavigationViewModel NavigationViewModel => ViewModel;

        /// <inheritdoc />
        public ObservationListViewModel ViewModel =>
            ViewModels.CrossViewModelLocator.Instance.ObservationListViewModel;

        public ObservationsListPage()
        {
            InitializeComponent();

            BindingContext = ViewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await ViewModel.LoadObservationsList(true);
        }

        private async void OnItemSelected(object sender, ItemTappedEventArgs e)
        {
            using var hud = await HudHelper.Instance.GetBusyHud(null);
            await TaskHelper.ReentryBlocker("openObject", async () =>
                {
                    // Taps on anything that is not an SelvedexObjectSummary are ignored.
                    if (!(e.Item is SelvedexObjectSummary item))
                        return;

                    await NavigationManager.NavigateToFormPage(item.Id);

                    //Un-select the row.
                    Lst.SelectedItem = null;
                });
        }

        private async void SearchTextChanged(object sender, TextChangedEventArgs e)
        {
            _isTypingCount++;
            // Keystrokes at 0 ms and 400 ms raise the count to 2; at 1000 ms it drops to 1 and
            // returns, and at 1400 ms it hits 0 and reloads once.
            await Task.Delay(1000);
            _isTypingCount--;

            if (_isTypingCount > 0)
                return;

            await ViewModel.LoadObservationsList(false);
        }
    }
}
