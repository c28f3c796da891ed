/*
 * After building the shell from XAML, the constructor takes up to three menu items from the map
 * page's ActivityPage and queues them into the flyout on the main thread: the result filter after
 * ObservationsFlyout and the other two after AboutHeader. A static helper builds a header
 * template: a vertical stack holding a bold title bound to Title.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LanraVel.Client.Common.Views.Base;

namespace LanraVel.Client.Common.Views.Navigation
{
    [XamlFilePath("Views\\Navigation\\AppShell.xaml")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppShell : Xamarin.Forms.Shell
    {
        public AppShell()
        {
            // Must run first, since it creates ObsShell and the named items whose positions are
            // read next.
            InitializeComponent();

            // Both indices are read before any item is inserted, and the inserts below are only
            // queued, so these positions come from the collection as InitializeComponent built it;
            // the result filter item, inserted above AboutHeader, moves userGuideItemIndex on by one.
            var lastMainItemIndex = ObsShell.Items.IndexOf(ObservationsFlyout);
            var userGuideItemIndex = ObsShell.Items.IndexOf(AboutHeader);

            // The casts require MapPageShellContent's Content to be an ActivityPage; any other
            // type throws InvalidCastException.
            var resultFilterItem = ((ActivityPage)((ShellContent)this.MapPageShellContent).Content)._resultFilterMenuItem;
            if(resultFilterItem != null)
            {
                this.Dispatcher.BeginInvokeOnMainThread(() => ObsShell.Items.Insert(lastMainItemIndex + 1, resultFilterItem));
                userGuideItemIndex++;
            }

            var selectedFarmItem = ((ActivityPage)((ShellContent)this.MapPageShellContent).Content)._selectedFarmMenuItem;
            if (selectedFarmItem != null)
                this.Dispatcher.BeginInvokeOnMainThread(() => ObsShell.Items.Insert(userGuideItemIndex + 1, selectedFarmItem));

            // Uses the same index as the selected farm item, so if the queue runs in order, this
            // item is inserted second and ends up above the farm item.
            var scoutingQuestionsFilterItem = ((ActivityPage)((ShellContent)this.MapPageShellContent).Content)._scoutingQuestionsFilterMenuItem;
            if(scoutingQuestionsFilterItem != null) 
                this.Dispatcher.BeginInvokeOnMainThread(() => ObsShell.Items.Insert(userGuideItemIndex + 1, scoutingQuestionsFilterItem));
        }

        private static DataTemplate CreateHeaderItemTemplate()
        {
            // The factory runs for each view the template creates, so every header gets its own
            // layout and label.
            return new DataTemplate(() =>
            {
                var layout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical
                };
                // A dynamic resource follows later changes to MainBackgroundColor.
                layout.SetDynamicResource(VisualElement.BackgroundColorProperty, "MainBackgroundColor");

                var titleLabel = new Label
                {
                    Margin = new Thickness(10, 10, 10, 5),
                    VerticalTextAlignment = TextAlignment.Center,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 24
                };
                titleLabel.SetBinding(Label.TextProperty, "Title");
                // Unlike the background, this color is read once per created view; without an
                // application or resource, the label keeps its default color.
                if (Application.Current != null && Application.Current.Resources.TryGetValue("InverseTextColor", out var inverseTextColor))
                    titleLabel.TextColor = (Color)inverseTextColor;

                layout.Children.Add(titleLabel);
                return layout;
            });
        }
    }
}
