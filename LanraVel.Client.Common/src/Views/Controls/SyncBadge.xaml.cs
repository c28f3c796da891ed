/*
 * Wraps a badge whose type, image source and count are bindable properties, and shows the control
 * only while Count is greater than zero.
 */
using Syncfusion.XForms.BadgeView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SyncBadge : ContentView
    {
        public static readonly BindableProperty BadgeTypeProperty =
            BindableProperty.Create(nameof(BadgeType), typeof(BadgeType), typeof(SyncBadge), defaultValue: BadgeType.None);

        public BadgeType BadgeType
        {
            get => (BadgeType) GetValue(BadgeTypeProperty);
            set => SetValue(BadgeTypeProperty, value);
        }

        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(SyncBadge));

        public ImageSource Source
        {
            get => (ImageSource) GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public static readonly BindableProperty CountProperty = BindableProperty.Create(nameof(Count), typeof(int),
            typeof(SyncBadge), propertyChanged: OnCountChanged);

        /// <summary>
        /// Runs on each change of Count and hides the control when the count is zero or negative.
        /// </summary>
        private static void OnCountChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var syncBadge = (SyncBadge) bindable;
            syncBadge.IsVisible = syncBadge.Count > 0;
        }

        public int Count
        {
            get => (int) GetValue(CountProperty);
            set => SetValue(CountProperty, value);
        }

        public SyncBadge()
        {
            InitializeComponent();

            // The change callback does not run for the default value of 0, so the initial
            // visibility has to be set here.
            IsVisible = Count > 0;
        }
    }
}
