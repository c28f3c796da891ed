/*
 * Lists imported objects against the view model shared through CrossViewModelLocator. Tapping an
 * item opens that object's form page behind a busy overlay. Search typing waits one second and
 * then reloads the list.
 */
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Common.ViewModels.List;
using LanraVel.Client.Common.Views.Common;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.List
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImportedObjectsListPage : SelvedexBasePage, ISelvedexPage<ImportedObjectListViewModel>
    {
        /// <summary>
        /// Counts search edits whose one-second delay is still running, so only the most recent
        /// edit reloads the list.
        /// </summary>
        int _isTypingCount = 0;

        public ImportedObjectListViewModel ViewModel => CrossViewModelLocator.Instance.ImportedObjectListViewModel;

        public ImportedObjectsListPage()
        {
            this.BindingContext = ViewModel;

            InitializeComponent();
        }

        async void OnItemSelected(object sender, ItemTappedEventArgs e)
        {
            await TaskHelper.ReentryBlocker("openObject", async () =>
            {
                var selectedItem = e.Item as ImportedObjectListItemViewModel;
                // Taps on items of any other type are ignored.
                if (selectedItem == null)
                    return;
                using (await HudHelper.Instance.GetBusyHud())
                {
                    await Domain.Manager.NavigationManager.NavigateToFormPage(selectedItem.Source.Id);
                }

                // Manually deselect item.
                Lst.SelectedItem = null;
            });
        }

        async void SearchTextChanged(object sender, TextChangedEventArgs e)
        {
            _isTypingCount++;
            // Typing "a" then "b" 300 ms apart raises the count to 2, and the first delay finishes
            // at 1 and returns. The second finishes at 0 and reloads, one second after the last
            // keystroke.
            await Task.Delay(1000);
            _isTypingCount--;
            if (_isTypingCount > 0)
            {
                return;
            }

            await ViewModel.LoadImportedObjectsList();
        }
    }
}
