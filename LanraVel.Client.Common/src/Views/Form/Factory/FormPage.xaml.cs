/*
 * Hosts a data-entry form as a page made of a tab strip (_tabHostView) and a view switcher
 * (_viewSwitcher), kept in index lockstep so that the tab at index i matches the FormTabItemView
 * at child index i. A radial menu mirrors the view model's RadialMenuCommands collection, showing
 * the delete, sync and send items only while their commands are in it. On appearing, the page
 * shows validation errors, refreshes the view model and passes the event to the selected tab view.
 * On disappearing, it passes the event on and then saves. Dispose detaches the view-model handlers
 * the constructor attached and clears the binding context.
 */
using LanraVel.Client.Common.Resources;
using LanraVel.Client.Common.Tools.Helpers;
using LanraVel.Client.Common.ViewModels.Form;
using LanraVel.Client.Common.Views.Form.FormFields.Base;
using LanraVel.Common.Model.FormData;
using Sharpnado.Tabs;
using Syncfusion.SfRadialMenu.XForms;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Form.Factory
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormPage : SelvedexBasePage, IFormPage, IDisposable
    {
        public FormViewModel ViewModel
        {
            get { return BindingContext as FormViewModel; }
        }

        /// <summary>
        /// -1 means no tab has been selected yet. AddFormTab uses this to select the first tab
        /// added, and the tab-change handler uses it to skip notifying a previous tab.
        /// </summary>
        private int _selectedTabIndex = -1;

        public FormPage(FormViewModel viewModel, bool isNestedPage)
        {
            InitializeComponent();

            BindingContext = viewModel;
            ViewModel.RadialMenuCommands.CollectionChanged += RadialMenuCommands_CollectionChanged;
            ViewModel.OnHistoryCommandExecuted += OnHistoryCommandExecuted;
            // The three command items are declared in XAML but removed here. Replaying the current
            // RadialMenuCommands as an Add event then restores only the items whose commands are
            // already present.
            RadialMenu.Items.Remove(DeleteMenuItem);
            RadialMenu.Items.Remove(SendMenuItem);
            RadialMenu.Items.Remove(SyncMenuItem);
            RadialMenuCommands_CollectionChanged(this,
                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, viewModel.RadialMenuCommands));
            // Nested pages never show the radial menu, although its items are still kept in sync.
            RadialMenu.IsVisible = !isNestedPage;
        }

        private void RadialMenuCommands_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removals run before additions, so a Replace event carrying both old and new items
            // ends with only the new ones shown.
            if (e.OldItems != null)
            {
                foreach (Command c in e.OldItems)
                {
                    SfRadialMenuItem menuItemToRemove = GetMenuItemFromCommand(c);
                    if (menuItemToRemove != null)
                    {
                        RadialMenu.Items.Remove(menuItemToRemove);
                    }
                }
            }

            if (e.NewItems != null)
            {
                foreach (Command command in e.NewItems)
                {
                    SfRadialMenuItem menuItemToAdd = GetMenuItemFromCommand(command);
                    if (menuItemToAdd != null)
                    {
                        // This skips an item that is already shown. Insert at 0 puts each added
                        // item first, so for commands added in the order A, B the menu shows B
                        // before A.
                        if (!RadialMenu.Items.Any(i => i == menuItemToAdd))
                        {
                            RadialMenu.Items.Insert(0, menuItemToAdd);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Matches by reference against the view model's command instances. Any other command
        /// yields null, and the caller ignores it.
        /// </summary>
        private SfRadialMenuItem GetMenuItemFromCommand(Command cmd)
        {
            if (cmd == ViewModel.DeleteObservationCommand)
            {
                return DeleteMenuItem;
            }
            if (cmd == ViewModel.SyncObservationCommand)
            {
                return SyncMenuItem;
            }
            if (cmd == ViewModel.SendReportCommand)
            {
                return SendMenuItem;
            }

            return null;
        }

        public void Appear()
        {
            OnAppearing();
        }

        protected override async void OnAppearing()
        {
            // The tab strip is hidden when the form has one tab or none.
            _tabHostView.IsVisible = _tabHostView.Tabs.Count > 1;

            base.OnAppearing();
            // Errors are shown and the alert is awaited before Refresh starts.
            List<string> errors = ViewModel.GetErrorMessages();
            if (errors.Any())
            {
                //Display Error messages
                await DialogHelper.DisplayAlert(ResStrings.Error, string.Join("\n", errors), ResStrings.Ok_Btn);
            }

            await ViewModel.Refresh();

            // Checked again because the page can be left and disposed while Refresh is awaited.
            if (ViewModel?.Source == null)
            {
                return;
            }

            ((FormTabItemView)_viewSwitcher?.Children[_viewSwitcher.SelectedIndex])?.OnAppearing();
        }

        public void Disappear()
        {
            OnDisappearing();
        }

        protected override async void OnDisappearing()
        {
            // Dispose sets BindingContext to null, which makes ViewModel null, so a disposed page
            // skips the whole disappear sequence.
            if (ViewModel != null)
            {
                base.OnDisappearing();
                ((FormTabItemView)_viewSwitcher?.Children[_viewSwitcher.SelectedIndex])?.OnDisappearing();
                await ViewModel?.Save();

                // Checked again because the page can be disposed while Save is awaited.
                if (ViewModel != null)
                {
                    ViewModel.HasDisappeared = true;
                }
            }
        }

        public void Dispose()
        {
            // Handlers are detached before BindingContext is cleared, because ViewModel is read
            // from the binding context.
            ViewModel.RadialMenuCommands.CollectionChanged -= RadialMenuCommands_CollectionChanged;
            ViewModel.OnHistoryCommandExecuted -= OnHistoryCommandExecuted;
            BindingContext = null;
        }

        /// <summary>
        /// Walks the tab views in switcher order and keeps fields that are T or derive from it. Tab
        /// 0's matches therefore come first in the returned list.
        /// </summary>
        public List<T> GetControls<T>() where T : FormFieldControlBase
        {
            var returnList = new List<T>();
            foreach (var formTabItemView in _viewSwitcher.Children)
            {
                var controlsInTab = ((FormTabItemView)formTabItemView).GetAllFields()
                    .Where(c => c is T)
                    .Select(c => (T)c);

                returnList.AddRange(controlsInTab);
            }

            return returnList;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Places the menu 100 units left of and above the page centre. For example, a 400 by
            // 800 page gives the point (100, 300).
            RadialMenu.Point = new Point((width / 2) - 100, (height / 2) - 100);
        }

        private void OnHistoryCommandExecuted(object sender, SelvedexObjectModel source)
        {
            new HistoryPopup(source).Show(false);
            // The radial menu is closed once the history popup has been shown.
            ViewModel.IsRadialMenuOpen = false;
        }

        #region Select tab

        public void SelectTabItem(Guid tabId)
        {
            FormTabItem tabItemModel = GetTabItem(tabId);
            // Single throws when no tab, or more than one tab, has this id. The index found here
            // is also valid for the switcher because tabs and views are added in pairs.
            var tabIndex = _tabHostView.Tabs.IndexOf(tabItemModel);
            _tabHostView.SelectedIndex = tabIndex;
        }

        public FormTabItem GetTabItem(Guid tabId)
        {
            return (FormTabItem)_tabHostView.Tabs.Single(t => ((FormTabItem)t).TabItemId == tabId);
        }

        public FormTabItemView GetTabItemView(Guid tabId)
        {
            var formTabItem = GetTabItem(tabId);
            var tabIndex = _tabHostView.Tabs.IndexOf(formTabItem);

            return (FormTabItemView)_viewSwitcher.Children[tabIndex];
        }

        #endregion

        #region Tab Methods

        internal void AddFormTab(FormTabItem tabItem, FormTabItemView tabView)
        {
            // The tab and its view are added in the same call, which keeps the two index sequences
            // aligned.
            _tabHostView.Tabs.Add(tabItem);
            _viewSwitcher.Children.Add(tabView);

            // Only the first added tab selects index 0 in both controls. _selectedTabIndex is not
            // set here; it stays -1 until the change handler runs.
            if (_selectedTabIndex == -1)
            {
                _tabHostView.SelectedIndex = 0;
                _viewSwitcher.SelectedIndex = 0;
                _viewSwitcher.IsVisible = true;
            }
        }

        private void TabHostView_SelectedTabIndexChanged(object sender, SelectedPositionChangedEventArgs e)
        {
            // Repeated notifications for the already selected index are ignored, so the tab view
            // does not get a second appear event.
            if (_selectedTabIndex == _tabHostView.SelectedIndex) return;

            if (_selectedTabIndex > -1)
            {
                ((FormTabItemView)_viewSwitcher.Children[_selectedTabIndex]).OnDisappearing();
            }

            _selectedTabIndex = _tabHostView.SelectedIndex;
            FormTabItemView tabItemView = (FormTabItemView)_viewSwitcher.Children[_selectedTabIndex];

            // Tab views are rendered lazily, on their first selection.
            if (!tabItemView.IsInitialized)
            {
                tabItemView.RenderTab();
            }

            // The switcher moves only after the tab is rendered, and the view gets OnAppearing
            // after it becomes the visible child.
            _viewSwitcher.SelectedIndex = _selectedTabIndex;

            tabItemView.OnAppearing();
        }

        #endregion
    }
}
