// Stands in for Syncfusion's SfBadgeView and BadgeSetting: a Xamarin.Forms view that shows its
// content with a small badge (the badge text on a fill coloured by BadgeType) at the top right
// corner; an empty badge text hides the badge. The stand-in does not animate the badge.
using Xamarin.Forms;

namespace Syncfusion.XForms.BadgeView
{
    public enum BadgeType
    {
        None,
        Primary,
        Success,
        Warning,
        Error
    }

    public enum BadgeAnimation
    {
        None,
        Scale
    }

    /// <summary>
    /// Only type, animation and font size are kept here, while Syncfusion's BadgeSetting offers
    /// more, such as the badge position.
    /// </summary>
    public class BadgeSetting : BindableObject
    {
        public static readonly BindableProperty BadgeTypeProperty = Create(nameof(BadgeType), typeof(BadgeType), BadgeType.None);
        public static readonly BindableProperty BadgeAnimationProperty = Create(nameof(BadgeAnimation), typeof(BadgeAnimation), BadgeAnimation.None);
        public static readonly BindableProperty FontSizeProperty = Create(nameof(FontSize), typeof(double), 12d);

        public BadgeType BadgeType { get => (BadgeType)GetValue(BadgeTypeProperty); set => SetValue(BadgeTypeProperty, value); }
        /// <summary>Kept as set: the badge is not animated.</summary>
        public BadgeAnimation BadgeAnimation { get => (BadgeAnimation)GetValue(BadgeAnimationProperty); set => SetValue(BadgeAnimationProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }

        internal SfBadgeView Owner { get; set; }

        private static BindableProperty Create(string name, System.Type type, object defaultValue) =>
            BindableProperty.Create(name, type, typeof(BadgeSetting), defaultValue,
                propertyChanged: (bindable, oldValue, newValue) => ((BadgeSetting)bindable).Owner?.Refresh());
    }

    public class SfBadgeView : ContentView
    {
        public static readonly BindableProperty BadgeTextProperty = BindableProperty.Create(nameof(BadgeText), typeof(string), typeof(SfBadgeView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((SfBadgeView)bindable).Refresh());
        public static readonly BindableProperty BadgeSettingsProperty = BindableProperty.Create(nameof(BadgeSettings), typeof(BadgeSetting), typeof(SfBadgeView), null,
            propertyChanged: OnBadgeSettingsChanged);

        private readonly Label _badge = new Label
        {
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.Start,
            Padding = new Thickness(4, 0),
            TextColor = Color.White,
            HorizontalTextAlignment = TextAlignment.Center
        };

        public SfBadgeView()
        {
            ControlTemplate = new ControlTemplate(() => new Grid { Children = { new ContentPresenter(), _badge } });
            Refresh();
        }

        public string BadgeText { get => (string)GetValue(BadgeTextProperty); set => SetValue(BadgeTextProperty, value); }
        public BadgeSetting BadgeSettings { get => (BadgeSetting)GetValue(BadgeSettingsProperty); set => SetValue(BadgeSettingsProperty, value); }

        private static void OnBadgeSettingsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var badgeView = (SfBadgeView)bindable;
            if (oldValue is BadgeSetting oldSettings)
                oldSettings.Owner = null;
            if (newValue is BadgeSetting newSettings)
            {
                newSettings.Owner = badgeView;
                // The settings take the badge view's binding context, so their bindings resolve like its own.
                SetInheritedBindingContext(newSettings, badgeView.BindingContext);
            }
            badgeView.Refresh();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BadgeSettings != null)
                SetInheritedBindingContext(BadgeSettings, BindingContext);
        }

        internal void Refresh()
        {
            BadgeSetting settings = BadgeSettings;
            _badge.Text = BadgeText;
            _badge.IsVisible = !string.IsNullOrEmpty(BadgeText);
            _badge.FontSize = settings?.FontSize ?? 12d;
            _badge.BackgroundColor = (settings?.BadgeType ?? BadgeType.None) switch
            {
                BadgeType.Primary => Color.RoyalBlue,
                BadgeType.Success => Color.Green,
                BadgeType.Warning => Color.Orange,
                BadgeType.Error => Color.Red,
                _ => Color.DimGray
            };
        }
    }
}
