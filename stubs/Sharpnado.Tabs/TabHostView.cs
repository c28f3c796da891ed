// Stand-in for Sharpnado.Tabs.TabHostView: a strip of tabs (scrolling sideways for TabType.Scrollable);
// tapping a tab selects it, and a new SelectedIndex marks that tab selected and raises SelectedTabIndexChanged,
// on which the page shows the matching view of its ViewSwitcher.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Sharpnado.Tabs
{
    public class TabHostView : ContentView
    {
        public static readonly BindableProperty TabTypeProperty = BindableProperty.Create(nameof(TabType), typeof(TabType), typeof(TabHostView), TabType.Fixed,
            propertyChanged: (bindable, oldValue, newValue) => ((TabHostView)bindable).BuildStrip());

        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(TabHostView), -1, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((TabHostView)bindable).OnSelectedIndexChanged());

        readonly StackLayout _strip = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };

        public TabHostView()
        {
            Tabs.CollectionChanged += OnTabsChanged;
            BuildStrip();
        }

        public event EventHandler<SelectedPositionChangedEventArgs> SelectedTabIndexChanged;

        public ObservableCollection<TabItem> Tabs { get; } = new ObservableCollection<TabItem>();

        public TabType TabType
        {
            get => (TabType)GetValue(TabTypeProperty);
            set => SetValue(TabTypeProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        void BuildStrip()
        {
            if (Content is ScrollView oldScrollView)
                oldScrollView.Content = null;
            Content = TabType == TabType.Scrollable
                ? new ScrollView { Orientation = ScrollOrientation.Horizontal, HorizontalScrollBarVisibility = ScrollBarVisibility.Never, Content = _strip }
                : (View)_strip;
            foreach (var tab in Tabs)
                tab.HorizontalOptions = TabOptions;
        }

        LayoutOptions TabOptions => TabType == TabType.Fixed ? LayoutOptions.FillAndExpand : LayoutOptions.Start;

        void OnTabsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (TabItem tab in e.NewItems ?? Array.Empty<TabItem>())
            {
                tab.HorizontalOptions = TabOptions;
                tab.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => SelectedIndex = Tabs.IndexOf(tab)) });
            }

            _strip.Children.Clear();
            foreach (var tab in Tabs)
                _strip.Children.Add(tab);
            UpdateSelection();
        }

        void OnSelectedIndexChanged()
        {
            UpdateSelection();
            Initializer.Log($"selected tab {SelectedIndex}");
            SelectedTabIndexChanged?.Invoke(this, new SelectedPositionChangedEventArgs(SelectedIndex));
        }

        void UpdateSelection()
        {
            for (var i = 0; i < Tabs.Count; i++)
                Tabs[i].IsSelected = i == SelectedIndex;
        }
    }
}
