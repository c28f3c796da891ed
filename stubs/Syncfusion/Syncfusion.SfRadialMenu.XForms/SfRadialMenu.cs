// Stands in for Syncfusion's SfRadialMenu and SfRadialMenuItem: a Xamarin.Forms view with a centre
// button at Point (the top left of the menu's square); tapping it opens or closes the menu (IsOpen,
// two-way), and the open menu shows its items on a circle around the centre. Tapping an item that
// holds items shows those instead (the centre button then goes back one level); tapping any other
// item runs its command. The items take the menu's binding context.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.SfRadialMenu.XForms
{
    [ContentProperty(nameof(Items))]
    public class SfRadialMenuItem : ContentView
    {
        public static readonly BindableProperty FontIconTextProperty = Create(nameof(FontIconText), typeof(string), null);
        public static readonly BindableProperty IconFontFamilyProperty = Create(nameof(IconFontFamily), typeof(string), null);
        public static readonly BindableProperty IconFontSizeProperty = Create(nameof(IconFontSize), typeof(double), 20d);
        public static readonly BindableProperty IconFontColorProperty = Create(nameof(IconFontColor), typeof(Color), Color.Default);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(SfRadialMenuItem));

        private readonly Label _icon = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };

        public SfRadialMenuItem()
        {
            Content = _icon;
            var tap = new TapGestureRecognizer();
            // A shown item sits in the menu's own layout, so the menu is its grandparent.
            tap.Tapped += (sender, e) => (Parent?.Parent as SfRadialMenu)?.OnItemTapped(this);
            GestureRecognizers.Add(tap);
            Items.CollectionChanged += (sender, e) => PassBindingContext();
            Refresh();
        }

        public string FontIconText { get => (string)GetValue(FontIconTextProperty); set => SetValue(FontIconTextProperty, value); }
        public string IconFontFamily { get => (string)GetValue(IconFontFamilyProperty); set => SetValue(IconFontFamilyProperty, value); }
        public double IconFontSize { get => (double)GetValue(IconFontSizeProperty); set => SetValue(IconFontSizeProperty, value); }
        public Color IconFontColor { get => (Color)GetValue(IconFontColorProperty); set => SetValue(IconFontColorProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

        /// <summary>The items shown when this item is tapped.</summary>
        public ObservableCollection<SfRadialMenuItem> Items { get; } = new ObservableCollection<SfRadialMenuItem>();

        private static BindableProperty Create(string name, Type type, object defaultValue) =>
            BindableProperty.Create(name, type, typeof(SfRadialMenuItem), defaultValue,
                propertyChanged: (bindable, oldValue, newValue) => ((SfRadialMenuItem)bindable).Refresh());

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            PassBindingContext();
        }

        private void PassBindingContext()
        {
            foreach (SfRadialMenuItem item in Items)
                SetInheritedBindingContext(item, BindingContext);
        }

        private void Refresh()
        {
            _icon.Text = FontIconText;
            _icon.FontFamily = IconFontFamily;
            _icon.FontSize = IconFontSize;
            _icon.TextColor = IconFontColor;
        }
    }

    public class SfRadialMenu : ContentView
    {
        /// <summary>
        /// These sizes are fixed in the stub. The library sets the rim radius and the centre
        /// button's size through its own properties (RimRadius, CenterButtonRadius).
        /// </summary>
        private const double Radius = 100;
        private const double ButtonSize = 50;

        public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SfRadialMenu), false, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                ((SfRadialMenu)bindable)._levels.Clear();
                ((SfRadialMenu)bindable).Render();
            });
        public static readonly BindableProperty PointProperty = BindableProperty.Create(nameof(Point), typeof(Point), typeof(SfRadialMenu), default(Point),
            propertyChanged: (bindable, oldValue, newValue) => ((SfRadialMenu)bindable).Render());

        private readonly AbsoluteLayout _layout = new AbsoluteLayout();
        /// <summary>
        /// The stub's centre glyph cannot be changed, whereas the library sets the centre button's
        /// text through CenterButtonText.
        /// </summary>
        private readonly Label _centerButton = new Label { Text = "\u2630", FontSize = 24, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
        private readonly Stack<SfRadialMenuItem> _levels = new Stack<SfRadialMenuItem>();

        public SfRadialMenu()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => OnCenterTapped();
            _centerButton.GestureRecognizers.Add(tap);
            Items.CollectionChanged += OnItemsChanged;
            Content = _layout;
            Render();
        }

        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
        public Point Point { get => (Point)GetValue(PointProperty); set => SetValue(PointProperty, value); }

        public ObservableCollection<SfRadialMenuItem> Items { get; } = new ObservableCollection<SfRadialMenuItem>();

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (SfRadialMenuItem item in Items)
                SetInheritedBindingContext(item, BindingContext);
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (SfRadialMenuItem item in e.NewItems ?? Array.Empty<SfRadialMenuItem>())
                SetInheritedBindingContext(item, BindingContext);
            Render();
        }

        private void OnCenterTapped()
        {
            if (IsOpen && _levels.Count > 0)
            {
                _levels.Pop();
                Render();
                return;
            }
            IsOpen = !IsOpen;
        }

        internal void OnItemTapped(SfRadialMenuItem item)
        {
            if (item.Items.Count > 0)
            {
                _levels.Push(item);
                Render();
                return;
            }
            if (item.Command?.CanExecute(null) == true)
                item.Command.Execute(null);
        }

        private void Render()
        {
            _layout.Children.Clear();
            double centerX = Point.X + Radius, centerY = Point.Y + Radius;
            if (IsOpen)
            {
                IList<SfRadialMenuItem> items = _levels.Count > 0 ? _levels.Peek().Items : Items;
                for (int i = 0; i < items.Count; i++)
                {
                    double angle = -Math.PI / 2 + 2 * Math.PI * i / items.Count;
                    double x = centerX + (Radius - ButtonSize / 2) * Math.Cos(angle) - ButtonSize / 2;
                    double y = centerY + (Radius - ButtonSize / 2) * Math.Sin(angle) - ButtonSize / 2;
                    AbsoluteLayout.SetLayoutBounds(items[i], new Rectangle(x, y, ButtonSize, ButtonSize));
                    _layout.Children.Add(items[i]);
                }
            }
            AbsoluteLayout.SetLayoutBounds(_centerButton, new Rectangle(centerX - ButtonSize / 2, centerY - ButtonSize / 2, ButtonSize, ButtonSize));
            _layout.Children.Add(_centerButton);
        }
    }
}
