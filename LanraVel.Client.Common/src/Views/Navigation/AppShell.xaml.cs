/*
 * Sets up the app's navigation shell: the constructor builds the flyout header and item templates
 * in code, opens on the map page and binds to the shared shell view model. The view model drives
 * the flyout's dynamic rows through two events: MenuLoaded inserts extra rows after the
 * observations item and after the about header, and MenuReset removes them again and reports back
 * through IsMenuCleared. The sync handler runs a sync behind a busy overlay, and pop navigations
 * are passed to the form coordinator before the shell's own handling.
 */
using System;
using System.Linq;
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Client.Common.ViewModels;
using LanraVel.Client.Common.ViewModels.Menu;
using LanraVel.Client.Common.Views.Form.Coordinator;
using LanraVel.Client.Common.Views.Navigation.Templates;
using LanraVel.Common.Framework.Manager;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Navigation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();

            // The flyout header (brand block and sync glyph) and the flyout item rows (icon glyph
            // and title) are built in code.
            FlyoutHeaderTemplate = CreateHeaderTemplate();
            ((FlyoutItemTemplateSelector)Resources["FlyoutTemplateSelector"]).NavigationItemTemplate = new DataTemplate(LoadDataTemplate);

            ObsShell.CurrentItem = MapPageShellContent;
            ViewModel = CrossViewModelLocator.Instance.AppShellViewModel;
            BindingContext = ViewModel;
            // Subscribed only after ViewModel and BindingContext are set, because both handlers
            // read the view model's menu lists and counts directly.
            ViewModel.MenuReset += OnMenuReset;
            ViewModel.MenuLoaded += RenderExtraMenuItems;
        }

        public AppShellViewModel ViewModel { get; set; }

        private void OnMenuReset(object sender, EventArgs e)
        {
            try
            {
                // Extra main rows sit directly after the observations item, so removing at index +
                // 1 repeatedly deletes them one by one; with the item at 4 and 2 extras, index 5
                // is removed twice.
                var observationsItemIndex = ObsShell.Items.IndexOf(ObservationsFlyout);
                for (int i = 0; i < ViewModel.ExtraMenuEntryCount; i++)
                {
                    ObsShell.Items.RemoveAt(observationsItemIndex + 1);
                }
                // Read after the main rows are removed, so this index already reflects those
                // removals.
                var aboutItemIndex = ObsShell.Items.IndexOf(AboutHeader);
                for (int i = 0; i < ViewModel.AboutCategoryExtraMenuItems.Count; i++)
                {
                    ObsShell.Items.RemoveAt(aboutItemIndex + 1);
                }
            }
            finally
            {
                // Set in finally so the flag is raised even if a removal throws, for example when
                // fewer rows exist than the counts expect.
                ViewModel.IsMenuCleared = true;
            }
        }

        private void RenderExtraMenuItems(object sender, EventArgs e)
        {
            // Read once, before any queued insert runs, and every main row is inserted at this
            // same slot, so later rows push earlier ones down: a list of A then B shows B then A.
            var lastMainItemIndex = ObsShell.Items.IndexOf(this.ObservationsFlyout);
            foreach (var menuItem in ViewModel.MainCategoryExtraMenuItems)
            {
                var automationID = $"{menuItem.Icon}{menuItem.Name}";
                // Each main row routes to the imported-objects list with the form ids
                // comma-joined; ids 3 and 7 give FormIds=3,7.
                var item = new MenuItem
                {
                    AutomationId = automationID,
                    Text = menuItem.Name,
                    IconImageSource = new FontImageSource
                    {
                        FontFamily = "FAS",
                        Glyph = menuItem.Icon.ToString() ?? "",
                        Color = SelvedexColors.InverseTextColor
                    },
                    Command = ViewModel.NavigateToRouteCmd,
                    CommandParameter =
                        $"//{NavigationPages.ImportedObjectsListPage}?FormIds={string.Join(",", menuItem.NavigationParameters.FormIds)}&PageTitle={menuItem.NavigationParameters.PageTitle}"
                };
                // The insert is queued to the main thread, so it runs after this method returns,
                // in queue order.
                Device.BeginInvokeOnMainThread(() => { ObsShell.Items.Insert(lastMainItemIndex + 1, item); });
            }

            foreach (var menuItem in ViewModel.AboutCategoryExtraMenuItems)
            {
                var automationID = $"{menuItem.Icon}{menuItem.Name}";
                var item = new MenuItem
                {
                    AutomationId = automationID,
                    Text = menuItem.Name,
                    IconImageSource = new FontImageSource
                    {
                        FontFamily = "FAS",
                        Glyph = menuItem.Icon.ToString() ?? "",
                        Color = SelvedexColors.InverseTextColor
                    },
                    Command = ViewModel.NavigateToRouteCmd,
                    CommandParameter =
                        $"//{NavigationPages.UserGuidePage}?FormIds={string.Join(",", menuItem.NavigationParameters.FormIds)}&PageTitle={menuItem.NavigationParameters.PageTitle}"
                };
                // Each item is inserted right after the about header, so the items end up in
                // reverse order of AboutCategoryExtraMenuItems. The index is read when the insert
                // runs, after the main-category inserts queued before it have moved the header.
                Device.BeginInvokeOnMainThread(() => { ObsShell.Items.Insert(ObsShell.Items.IndexOf(this.AboutHeader) + 1, item); });
            }
        }

        private async void SyncTapped(object sender, EventArgs e)
        {
            // The busy overlay stays up until the using block ends, which is after the sync and
            // after the flyout is closed.
            using (await HudHelper.Instance.GetBusyHud())
            {
                await ApplicationManager.Instance.StartSync();
                // The flyout closes only once the sync has finished.
                Shell.Current.FlyoutIsPresented = false;
            }
        }

        protected override async void OnNavigated(ShellNavigatedEventArgs args)
        {
            if (args.Source == ShellNavigationSource.Pop || args.Source == ShellNavigationSource.PopToRoot)
            {
                // On a back navigation the form coordinator is given the location that was left,
                // and the base handling runs only after this call completes.
                await FormCoordinator.Instance.NavigationPop(args.Previous);
            }

            base.OnNavigated(args);
        }
    }
}
