// Stand-in for Sharpnado.Tabs.ViewSwitcher: its views share one place and only the one at SelectedIndex is visible.
using Xamarin.Forms;

namespace Sharpnado.Tabs
{
    public class ViewSwitcher : Grid
    {
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(ViewSwitcher), -1, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((ViewSwitcher)bindable).UpdateVisibility());

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            UpdateVisibility();
        }

        void UpdateVisibility()
        {
            for (var i = 0; i < Children.Count; i++)
                Children[i].IsVisible = i == SelectedIndex;
        }
    }
}
