/*
 * Builds the shell's menu from cached form definitions and handles route navigation for it.
 * LoadMenuAsync first raises MenuReset and waits for IsMenuCleared, then rebuilds two lists: form
 * entries for the main category and user-guide entries for the about category. It finally raises
 * MenuLoaded so listeners can render the new entries. Each MainMenuItem carries
 * NavigationParameters holding the form ids it opens, and GetFormMenuItem later searches these by
 * id. NavigateToRouteCmd passes a route string straight to NavigationManager.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using LanraVel.Client.Common.Domain.Manager.FormDefinition;
using LanraVel.Client.Common.Domain.Manager;
using GalaSoft.MvvmLight.Command;
using System.Linq;
using LanraVel.Client.Common.Resources;

namespace LanraVel.Client.Common.ViewModels.Menu
{
    public class AppShellViewModel : BaseViewModel
    {
        /// <summary>
        /// Both default routes pass an empty FormIds value and the objects title as query
        /// parameters.
        /// </summary>
        public string AllImportedObjectsRoute { get; set; } = $"///{NavigationPages.ImportedObjectsListPage}?FormIds=&PageTitle={ResStrings.Objects_Ttl}";
        public string DefaultUserGuideRoute { get; set; } = $"///{NavigationPages.UserGuidePage}?FormIds=&PageTitle={ResStrings.Objects_Ttl}";
        public string ApplicationVersion { get; }
        public string AppVersionDesc => $"v{ApplicationVersion}";
        public string Logo { get; }

        public List<MainMenuItem> MainCategoryExtraMenuItems { get; } = new List<MainMenuItem>();
        public List<MainMenuItem> AboutCategoryExtraMenuItems { get; } = new List<MainMenuItem>();

        public event EventHandler MenuLoaded;
        public event EventHandler MenuReset; 

        private Xamarin.Forms.Command<string> _navigateToRouteCmd;
        public Xamarin.Forms.Command<string> NavigateToRouteCmd
        {
            get { return _navigateToRouteCmd; }
            set { Set(ref _navigateToRouteCmd, value); }
        }
        /// <summary>
        /// Counts only newly added main-category items, not form ids merged into an existing item;
        /// it is reset to 0 at each load.
        /// </summary>
        public int ExtraMenuEntryCount { get; private set; } = 0;

        /// <summary>
        /// LoadMenuAsync waits until this is true after raising MenuReset, so a MenuReset handler
        /// or other code has to set it; the load then sets it back to false for the next round.
        /// </summary>
        public bool IsMenuCleared { get; set; } = false;

        public AppShellViewModel()
        {
            ApplicationVersion = Xamarin.Essentials.VersionTracking.CurrentVersion;
            Logo = $"{LanraVel.Common.Constants.AppName}.png";

            NavigateToRouteCmd = new Xamarin.Forms.Command<string>(OnNavigateToRoute);
        }

        /// <summary>
        /// Command actions return void, so the navigation task is awaited here rather than by the
        /// command.
        /// </summary>
        private async void OnNavigateToRoute(string route)
        {
            await NavigationManager.GoToAsync(route);
        }

        public async Task LoadMenuAsync()
        {
            MenuReset?.Invoke(this, EventArgs.Empty);
            // Polls every 250 ms; the loop ends only once IsMenuCleared becomes true, so the lists
            // below are not rebuilt before the reset has been acknowledged.
            while (!IsMenuCleared)
                await Task.Delay(250);

            ExtraMenuEntryCount = 0;
            IsMenuCleared = false;
            MainCategoryExtraMenuItems.Clear();
            AboutCategoryExtraMenuItems.Clear();

            var formDefinitions = await FormDefinitionCacheManager.Instance.GetAll();

            // Build form menu items
            foreach (var groupedFormDef in formDefinitions.Where(f => f.MenuTranslationId.HasValue).GroupBy(f => f.MenuTranslationId.Value).OrderBy(f => f.Min(p => p.Prefix)))
            {
                // Definitions sharing a menu translation id form one group, and groups are visited
                // in order of their smallest Prefix. A definition whose title and icon match an
                // item already built anywhere in the list only adds its id to that item's FormIds.
                // For example, two definitions with the same title and icon give one item with two
                // ids and raise ExtraMenuEntryCount by 1.
                foreach (var formDefinition in groupedFormDef)
                {
                    var title = formDefinition.MenuText.GetText(CodeLanguage);
                    var existingMenuItem = MainCategoryExtraMenuItems.FirstOrDefault(m => m.Name == title && m.Icon == formDefinition.MenuIcon);
                    if (existingMenuItem != null)
                    {
                        existingMenuItem.NavigationParameters.FormIds.Add(formDefinition.Id);
                        continue;
                    }

                    ExtraMenuEntryCount++;
                    // A definition with no MenuIcon value gets char 0 as its icon.
                    MainCategoryExtraMenuItems.Add(new MainMenuItem(title, (char)formDefinition.MenuIcon.GetValueOrDefault())
                    {
                        NavigationParameters = new NavigationParameters(title, new List<Guid> { formDefinition.Id })
                    }
                    );
                }
            }

            // Build user manual objects
            var groupedMenuItems = formDefinitions.Where(f => f.ManualTranslationId.HasValue).GroupBy(f => f.ManualTranslationId.Value).Select(f => f.First()).OrderBy(f => f.Prefix).ToList();
            // Only the first definition of each manual translation id is kept, ordered by Prefix,
            // so each about item opens exactly one form id and uses a fixed icon.
            foreach (var formDef in groupedMenuItems)
            {
                string title = formDef.ManualMenuText.GetText(CodeLanguage);
                AboutCategoryExtraMenuItems.Add(new MainMenuItem(title, '\uF02D')
                {
                    NavigationParameters = new NavigationParameters(title, new List<Guid> { formDef.Id })
                }
                    );
            }
            MenuLoaded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns the first main-category item whose FormIds contains formId, or null when none
        /// does, including before the first load.
        /// </summary>
        public MainMenuItem GetFormMenuItem(Guid formId)
        {
            return MainCategoryExtraMenuItems.FirstOrDefault(m => m.NavigationParameters != null && m.NavigationParameters.FormIds.Contains(formId));
        }
    }

    /// <summary>
    /// A menu entry with a display name, an icon glyph and the navigation parameters that selecting
    /// it uses.
    /// </summary>
    public class MainMenuItem
    {
        public string Name { get; }
        public char Icon { get; } = (char)61524;

        public NavigationParameters NavigationParameters { get; set; }

        public MainMenuItem(string name, char icon = (char)61524)
        {
            Name = name;
            Icon = icon;
        }
    }
}
