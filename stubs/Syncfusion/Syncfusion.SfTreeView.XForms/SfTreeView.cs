// Stands in for Syncfusion's SfTreeView: a Xamarin.Forms view that builds a node tree from its
// ItemsSource (children found through the hierarchy property descriptors), shows the expanded rows
// with the item template, indented by level, and selects a row when it is tapped (SingleDeselect:
// tapping the selected row deselects it), letting SelectionChanging edit the change first. Loaded is
// raised when the page holding the tree first appears.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Syncfusion.TreeView.Engine;
using Xamarin.Forms;

namespace Syncfusion.XForms.TreeView
{
    /// <summary>
    /// Syncfusion's RootNodesExpanded mode is missing from this stub, which offers only None and
    /// AllNodesExpanded.
    /// </summary>
    public enum AutoExpandMode
    {
        None,
        AllNodesExpanded
    }

    /// <summary>
    /// This stub offers only Single and SingleDeselect, unlike Syncfusion, which also has None,
    /// Multiple and Extended selection modes.
    /// </summary>
    public enum TreeViewSelectionMode
    {
        Single,
        SingleDeselect
    }

    public class TreeViewLoadedEventArgs : EventArgs
    {
    }

    public class ItemSelectionChangingEventArgs : EventArgs
    {
        public ItemSelectionChangingEventArgs(IList<object> addedItems, IList<object> removedItems)
        {
            AddedItems = addedItems;
            RemovedItems = removedItems;
        }

        public IList<object> AddedItems { get; }

        public IList<object> RemovedItems { get; }
    }

    public static class TreeViewCollectionExtensions
    {
        /// <summary>Copies the items into the collection type that SelectedItems takes.</summary>
        public static ObservableCollection<object> ToObservableCollection(this IEnumerable source) =>
            new ObservableCollection<object>(source.Cast<object>());
    }

    public class SfTreeView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfTreeView),
            propertyChanged: (bindable, oldValue, newValue) => ((SfTreeView)bindable).BuildNodes());
        public static readonly BindableProperty SelectedItemsProperty = Create(nameof(SelectedItems), typeof(ObservableCollection<object>), null);
        public static readonly BindableProperty ItemTemplateProperty = Create(nameof(ItemTemplate), typeof(DataTemplate), null);
        public static readonly BindableProperty ItemHeightProperty = Create(nameof(ItemHeight), typeof(double), 40d);
        public static readonly BindableProperty IndentationProperty = Create(nameof(Indentation), typeof(double), 40d);
        public static readonly BindableProperty ExpanderWidthProperty = Create(nameof(ExpanderWidth), typeof(double), 40d);
        public static readonly BindableProperty SelectionModeProperty = Create(nameof(SelectionMode), typeof(TreeViewSelectionMode), TreeViewSelectionMode.Single);
        public static readonly BindableProperty SelectionBackgroundColorProperty = Create(nameof(SelectionBackgroundColor), typeof(Color), Color.LightGray);
        public static readonly BindableProperty IsAnimationEnabledProperty = BindableProperty.Create(nameof(IsAnimationEnabled), typeof(bool), typeof(SfTreeView), false);
        public static readonly BindableProperty AutoExpandModeProperty = BindableProperty.Create(nameof(AutoExpandMode), typeof(AutoExpandMode), typeof(SfTreeView), AutoExpandMode.None,
            propertyChanged: (bindable, oldValue, newValue) => ((SfTreeView)bindable).BuildNodes());

        private readonly StackLayout _rows = new StackLayout { Spacing = 0 };
        private Page _page;
        private Element _watched;
        private bool _isLoaded;

        public event EventHandler<TreeViewLoadedEventArgs> Loaded;

        public event EventHandler<ItemSelectionChangingEventArgs> SelectionChanging;

        public SfTreeView()
        {
            Content = new ScrollView { Content = _rows };
            // XAML may set the descriptors after ItemsSource: the nodes are built again with them.
            HierarchyPropertyDescriptors.CollectionChanged += (sender, e) => BuildNodes();
        }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public ObservableCollection<object> SelectedItems { get => (ObservableCollection<object>)GetValue(SelectedItemsProperty); set => SetValue(SelectedItemsProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public double ItemHeight { get => (double)GetValue(ItemHeightProperty); set => SetValue(ItemHeightProperty, value); }
        public double Indentation { get => (double)GetValue(IndentationProperty); set => SetValue(IndentationProperty, value); }
        public double ExpanderWidth { get => (double)GetValue(ExpanderWidthProperty); set => SetValue(ExpanderWidthProperty, value); }
        public TreeViewSelectionMode SelectionMode { get => (TreeViewSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public Color SelectionBackgroundColor { get => (Color)GetValue(SelectionBackgroundColorProperty); set => SetValue(SelectionBackgroundColorProperty, value); }
        /// <summary>Kept as set: rows expand without animation.</summary>
        public bool IsAnimationEnabled { get => (bool)GetValue(IsAnimationEnabledProperty); set => SetValue(IsAnimationEnabledProperty, value); }
        /// <summary>Setting it builds the nodes again, expanded or not.</summary>
        public AutoExpandMode AutoExpandMode { get => (AutoExpandMode)GetValue(AutoExpandModeProperty); set => SetValue(AutoExpandModeProperty, value); }

        public HierarchyPropertyDescriptors HierarchyPropertyDescriptors { get; } = new HierarchyPropertyDescriptors();

        /// <summary>The root nodes.</summary>
        public TreeViewNodeCollection Nodes { get; } = new TreeViewNodeCollection();

        public void ExpandNode(TreeViewNode node) => node.IsExpanded = true;

        private static BindableProperty Create(string name, Type type, object defaultValue) =>
            BindableProperty.Create(name, type, typeof(SfTreeView), defaultValue,
                propertyChanged: (bindable, oldValue, newValue) => ((SfTreeView)bindable).Render());

        protected override void OnParentSet()
        {
            base.OnParentSet();
            FindPage();
        }

        /// <summary>
        /// Watches for the page that holds the tree. While the tree's top ancestor is not yet in a
        /// page (XAML adds the page content last), that ancestor is watched for getting a parent.
        /// </summary>
        private void FindPage()
        {
            if (_watched != null)
                _watched.PropertyChanged -= OnWatchedPropertyChanged;
            if (_page != null)
                _page.Appearing -= OnPageAppearing;
            _watched = null;
            _page = null;
            if (_isLoaded)
                return;
            Element element = this;
            while (element.Parent != null && element is not Page)
                element = element.Parent;
            _page = element as Page;
            if (_page != null)
            {
                _page.Appearing += OnPageAppearing;
                return;
            }
            _watched = element;
            _watched.PropertyChanged += OnWatchedPropertyChanged;
        }

        private void OnWatchedPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Parent))
                FindPage();
        }

        private void OnPageAppearing(object sender, EventArgs e)
        {
            _isLoaded = true;
            FindPage();
            Loaded?.Invoke(this, new TreeViewLoadedEventArgs());
        }

        private void BuildNodes()
        {
            Nodes.Clear();
            if (ItemsSource != null)
            {
                foreach (object item in ItemsSource)
                    Nodes.Add(CreateNode(item, 0));
            }
            Render();
        }

        private TreeViewNode CreateNode(object item, int level)
        {
            var node = new TreeViewNode(item, level, AutoExpandMode == AutoExpandMode.AllNodesExpanded, changedNode => Render());
            HierarchyPropertyDescriptor descriptor = HierarchyPropertyDescriptors.FirstOrDefault(d => d.TargetType == null || d.TargetType.IsInstanceOfType(item));
            if (descriptor?.ChildPropertyName != null && item?.GetType().GetProperty(descriptor.ChildPropertyName)?.GetValue(item) is IEnumerable children)
            {
                foreach (object child in children)
                    node.ChildNodes.Add(CreateNode(child, level + 1));
            }
            return node;
        }

        private void Render()
        {
            _rows.Children.Clear();
            foreach (TreeViewNode node in Nodes)
                AddRows(node);
        }

        private void AddRows(TreeViewNode node)
        {
            var expander = new Label
            {
                Text = node.ChildNodes.Count == 0 ? "" : node.IsExpanded ? "\u25BE" : "\u25B8",
                WidthRequest = ExpanderWidth,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            var expanderTap = new TapGestureRecognizer();
            expanderTap.Tapped += (sender, e) => node.IsExpanded = !node.IsExpanded;
            expander.GestureRecognizers.Add(expanderTap);

            View content = ItemTemplate?.CreateContent() as View ?? new Label { Text = node.Content?.ToString() };
            content.BindingContext = node.Content;
            var row = new Grid
            {
                HeightRequest = ItemHeight,
                Padding = new Thickness(node.Level * Indentation, 0, 0, 0),
                BackgroundColor = SelectedItems?.Contains(node.Content) == true ? SelectionBackgroundColor : Color.Transparent,
                ColumnDefinitions = { new ColumnDefinition { Width = ExpanderWidth }, new ColumnDefinition { Width = GridLength.Star } }
            };
            Grid.SetColumn(content, 1);
            row.Children.Add(expander);
            row.Children.Add(content);
            var rowTap = new TapGestureRecognizer();
            rowTap.Tapped += (sender, e) => OnItemTapped(node.Content);
            content.GestureRecognizers.Add(rowTap);
            _rows.Children.Add(row);

            if (node.IsExpanded)
            {
                foreach (TreeViewNode child in node.ChildNodes)
                    AddRows(child);
            }
        }

        private void OnItemTapped(object item)
        {
            ObservableCollection<object> selected = SelectedItems ?? (SelectedItems = new ObservableCollection<object>());
            var added = new List<object>();
            var removed = new List<object>();
            if (selected.Contains(item))
            {
                if (SelectionMode != TreeViewSelectionMode.SingleDeselect)
                    return;
                removed.Add(item);
            }
            else
            {
                removed.AddRange(selected);
                added.Add(item);
            }

            var args = new ItemSelectionChangingEventArgs(added, removed);
            SelectionChanging?.Invoke(this, args);
            foreach (object removedItem in args.RemovedItems)
                selected.Remove(removedItem);
            foreach (object addedItem in args.AddedItems)
                selected.Add(addedItem);
            Render();
        }
    }
}
