/*
 * Shows a hierarchical list as a Syncfusion tree, lets the user pick items and writes those picks
 * into a form field's values. The constructor builds a tree of TreeViewListItem from the list's
 * roots and marks items whose Id already appears in the field. Typing a filter shows pruned copies
 * of the tree; clearing it shows the full tree again and recomputes the selection from the field's
 * values. Selection events drop non-selectable items and send the rest to UpdateListItemSelection,
 * which edits _sourceField.Values directly.
 */
using LanraVel.Client.Common.Models.TreeView;
using LanraVel.Client.Common.Tools.Extensions;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.FormDefinition.List;
using Syncfusion.TreeView.Engine;
using Syncfusion.XForms.TreeView;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Form.FormFields.List
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnitTreeViewSelectionPage : ContentPage
    {
        /// <summary>
        /// The field's Values are what counts as selected: UpdateListItemSelection changes them,
        /// and SyncSelectionWithField copies them back into the tree's IsSelected flags.
        /// </summary>
        private readonly SelvedexObjectFieldModel _sourceField;
        /// <summary>
        /// Kept because filtering forces every node open; the saved choice is put back when the
        /// filter is cleared.
        /// </summary>
        private bool _expandTreeItems { get; set; }
        public List<TreeViewListItem> TreeViewListItems { get; set; }

        /// <summary>
        /// Holds every tree item whose IsSelected flag is set; it is rebuilt when the filter is
        /// cleared.
        /// </summary>
        public ObservableCollection<object> SelectedItems { get; set; }
        public UnitTreeViewSelectionPage(
            ListModel list,
            string codeLanguage,
            SelvedexObjectFieldModel sourceField,
            bool isFilterVisible,
            bool expandTreeItems)
        {
            InitializeComponent();

            _expandTreeItems      = expandTreeItems;
            TreeSearchBar.IsVisible = isFilterVisible;

            ChangeSfTreeViewExpandMode(_expandTreeItems);

            // Each field value is reduced to its ListItem, so that BuildTreeViewItems can mark
            // matches by Id.
            TreeViewListItems = BuildTreeViewItems(list.GetRootItems(),
                                                   sourceField.Values.Select(listItemValue => listItemValue.ListItem).ToList(),
                                                   codeLanguage);

            SelectedItems = TreeViewListItems.SelectMany(li => li.GetAllSelectedTreeViewItems()).ToObservableCollection();

            _sourceField = sourceField;
        }

        /// <summary>
        /// Works recursively, so each level is sorted by Order on its own. Items with Order 3, 1, 2
        /// come out as 1, 2, 3. An item counts as selected when its Id matches, not when it is the
        /// same object.
        /// </summary>
        private List<TreeViewListItem> BuildTreeViewItems(List<ListItemModel> parentListItems,
                                                          List<ListItemModel> selectLisItems,
                                                          string codeLanguage)
        {
            List<TreeViewListItem> treeViewItems = new List<TreeViewListItem>();

            foreach (ListItemModel listItem in parentListItems)
            {
                treeViewItems.Add(new TreeViewListItem
                {
                    IsSelected = selectLisItems.Exists(li => li.Id == listItem.Id),
                    Item = listItem,
                    Label = listItem.GetName(codeLanguage),
                    Children = BuildTreeViewItems(listItem.Children, selectLisItems, codeLanguage)
                });
            }

            return treeViewItems.OrderBy(i => i.Item.Order).ToList();
        }

        private void ChangeSfTreeViewExpandMode(bool expandTreeItems)
        {
            SfTreeView.AutoExpandMode = expandTreeItems ? AutoExpandMode.AllNodesExpanded : AutoExpandMode.None;
        }

        private void ExpandSelectedSfTreeViewItems()
        {
            // Loops over the top-level nodes only; the overload below walks down into the
            // children.
            var treeNodesCount = SfTreeView.Nodes.Count();
            for (int i = 0; i < treeNodesCount; i++)
            {
                TreeViewNode node = SfTreeView.Nodes[i];
                ExpandSelectedSfTreeViewItems(node);
            }
        }

        private void ExpandSelectedSfTreeViewItems(TreeViewNode node)
        {
            // Expands the node when GetAllSelectedTreeViewItems finds anything for its item, so
            // selected entries start out visible.
            if ((node.Content as TreeViewListItem).GetAllSelectedTreeViewItems().Count > 0)
            {
                SfTreeView.ExpandNode(node);
            }

            foreach (TreeViewNode childNode in node.ChildNodes)
            {
                ExpandSelectedSfTreeViewItems(childNode);
            }
        }

        private void OnFilterTextChanged(object sender, TextChangedEventArgs e)
        {
            // UpdateListItemSelection never sets IsSelected, so the flags are refreshed from the
            // field first. Both branches below then read the selection from those flags.
            SyncSelectionWithField(TreeViewListItems);
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                ChangeSfTreeViewExpandMode(_expandTreeItems);
                SfTreeView.ItemsSource = TreeViewListItems;
                SelectedItems = TreeViewListItems.SelectMany(li => li.GetAllSelectedTreeViewItems()).ToObservableCollection();
                SfTreeView.SelectedItems = SelectedItems;
                ExpandSelectedSfTreeViewItems();
                return;
            }

            // Every node is forced open so that a match deep in the tree can be seen.
            ChangeSfTreeViewExpandMode(true);

            // A root with no match anywhere below it comes back as null and is dropped.
            var filteredItems = TreeViewListItems.Select(item => GetFilteredTreeViewList(item, e.NewTextValue))
                                                 .Where(item => item != null)
                                                 .ToList();

            SfTreeView.ItemsSource = filteredItems;
            SfTreeView.SelectedItems = filteredItems.SelectMany(li => li.GetAllSelectedTreeViewItems()).ToObservableCollection();
        }

        private void SyncSelectionWithField(IEnumerable<TreeViewListItem> items)
        {
            foreach (var item in items)
            {
                item.IsSelected = _sourceField.Values.Any(v => v.ValueListItemId == item.Item.Id);
                SyncSelectionWithField(item.Children);
            }
        }

        private TreeViewListItem GetFilteredTreeViewList(TreeViewListItem treeViewListItem, string searchText)
        {
            // Children are changed only on the copy, so the unfiltered TreeViewListItems stays as
            // it was. Matching ignores case and trims both strings: a search for " ber" matches
            // "Berlin". A node whose own label matches is kept with all of its children.
            var filteredNode = (TreeViewListItem)treeViewListItem.Clone();

            // Check if current node contains the search word.
            if (filteredNode.Label.ToLower().Trim().Contains(searchText.ToLower().Trim()))
            {
                return filteredNode;
            }

            // Iterate through child nodes and keep only the filtered copies of those that contain the search word.
            var filteredChildren = new List<TreeViewListItem>();
            foreach (var childNode in filteredNode.Children.ToList())
            {
                var filteredChild = GetFilteredTreeViewList(childNode, searchText);
                if (filteredChild != null)
                {
                    filteredChildren.Add(filteredChild);
                }
            }
            // Only the children that matched, or have matching descendants, are kept.
            filteredNode.Children = filteredChildren;

            // If current node don't have a child after the filter , This node is not useful so it returns null;
            return filteredNode.HasChildren ? filteredNode : null;
        }

        /// <summary>
        /// Tapping a non-selectable item takes it out of AddedItems and toggles its expansion
        /// instead, so group headers open and close rather than being picked.
        /// </summary>
        private async void SfTreeView_SelectionChanging(object sender, ItemSelectionChangingEventArgs e)
        {
            foreach (TreeViewListItem item in e.AddedItems.Cast<TreeViewListItem>().Where(i => !i.Item.IsSelectable).ToList())
            {
                e.AddedItems.Remove(item);

                // Finds the node by comparing references over SfTreeView.Nodes; when no node there
                // holds the item, nothing is toggled.
                var node = SfTreeView.Nodes.SingleOrDefault(n => (object)(n.Content as TreeViewListItem) == (object)item);
                if (node != null)
                {
                    node.IsExpanded = !node.IsExpanded;
                }
            }

            // Stops when nothing is left, for example when only non-selectable items were tapped.
            if (e.AddedItems.Count == 0 && e.RemovedItems.Count == 0)
            {
                return;
            }

            // In single-value mode, picking an item leaves the page; the field is updated after
            // the await returns.
            if (!_sourceField.FormFieldDefinition.IsMultipleValues && e.AddedItems.Count > 0)
            {
                await Navigation.PopAsync();
            }

            // Removals run before additions.
            foreach (TreeViewListItem item in e.RemovedItems.Cast<TreeViewListItem>())
            {
                UpdateListItemSelection(item.Item, false);
            }

            foreach (TreeViewListItem item in e.AddedItems.Cast<TreeViewListItem>())
            {
                UpdateListItemSelection(item.Item, true);
            }
        }
        /// <summary>
        /// Clearing a selection removes every value whose ValueListItemId matches. Setting one adds
        /// a new value without looking for an existing one; in single-value mode all values are
        /// cleared first.
        /// </summary>
        public void UpdateListItemSelection(ListItemModel selectedItem, bool isSelected)
        {
            if (selectedItem == null)
            {
                return;
            }
            bool isMultipleValues = _sourceField.FormFieldDefinition.IsMultipleValues;
            if (isSelected == false)
            {
                var removeValues = _sourceField.Values.Where(v => v.ValueListItemId == selectedItem.Id).ToList();

                if (removeValues.Count == 0)
                {
                    return;
                }
                // Takes a copy first, so that Values is not changed while it is being enumerated.
                removeValues.ForEach(v => _sourceField.Values.Remove(v));
                return;
            }
            if (!isMultipleValues)
            {
                _sourceField.Values.Clear();
            }
            // Builds the stored value from the list item and passes null as the second argument.
            ListItemValueModel valueItemList = ListItemValueModel.NewListItemValue(selectedItem, null);
            _sourceField.AddNewValue(valueItemList);
        }
        private void SfTreeView_Loaded(object sender, TreeViewLoadedEventArgs e)
        {
            // Expands the branches that hold a selection once the control has loaded its nodes.
            ExpandSelectedSfTreeViewItems();
        }
    }
}
