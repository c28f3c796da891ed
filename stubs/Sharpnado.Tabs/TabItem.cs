// Stand-in for Sharpnado.Tabs' tab items: TabItem (selected or not), TabTextItem (a text label) and
// MaterialUnderlinedTabItem (the label, underlined and coloured while its tab is selected).
using Xamarin.Forms;

namespace Sharpnado.Tabs
{
    public enum TabType
    {
        Fixed,
        Scrollable
    }

    public abstract class TabItem : ContentView
    {
        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(TabItem), false);

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }
    }

    public abstract class TabTextItem : TabItem
    {
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(TabTextItem));

        public static readonly BindableProperty SelectedTabColorProperty = BindableProperty.Create(nameof(SelectedTabColor), typeof(Color), typeof(TabTextItem), Color.Accent);

        public static readonly BindableProperty UnselectedLabelColorProperty = BindableProperty.Create(nameof(UnselectedLabelColor), typeof(Color), typeof(TabTextItem), Color.Gray);

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public Color SelectedTabColor
        {
            get => (Color)GetValue(SelectedTabColorProperty);
            set => SetValue(SelectedTabColorProperty, value);
        }

        public Color UnselectedLabelColor
        {
            get => (Color)GetValue(UnselectedLabelColorProperty);
            set => SetValue(UnselectedLabelColorProperty, value);
        }
    }

    public class MaterialUnderlinedTabItem : TabTextItem
    {
        readonly Label _label = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
        readonly BoxView _underline = new BoxView { HeightRequest = 2, VerticalOptions = LayoutOptions.End };

        public MaterialUnderlinedTabItem()
        {
            Content = new Grid { Children = { _label, _underline } };
            Update();
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(Label) || propertyName == nameof(IsSelected)
                || propertyName == nameof(SelectedTabColor) || propertyName == nameof(UnselectedLabelColor))
                Update();
        }

        void Update()
        {
            if (_label == null)
                return;
            _label.Text = Label;
            _label.TextColor = IsSelected ? SelectedTabColor : UnselectedLabelColor;
            _underline.Color = SelectedTabColor;
            _underline.IsVisible = IsSelected;
        }
    }
}
