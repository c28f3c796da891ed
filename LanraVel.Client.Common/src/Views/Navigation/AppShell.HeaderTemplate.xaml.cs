/*
 * Builds the shell's flyout header as a DataTemplate whose factory creates a grid holding the
 * brand block and a bold font-icon label at its top-right corner. Tapping the label calls
 * SyncTapped.
 */
using LanraVel.Client.Common.Views.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Navigation
{
    public partial class AppShell : Shell
    {
        private DataTemplate CreateHeaderTemplate()
        {
            // Passing the method as the factory means each header gets a new grid, label and tap
            // recognizer.
            return new DataTemplate(CreateHeaderView);
        }

        private object CreateHeaderView()
        {
            var grid = new Grid();
            grid.SetValue(Grid.RowProperty, 0);
            // The dynamic resource keeps the background in step if "MainBackgroundColor" is
            // replaced at runtime.
            grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "MainBackgroundColor");

            grid.Children.Add(new BrandBlock());

            var syncLabel = new Label
            {
                Text = "\uF2F1",
                FontSize = 30d,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(20d)
            };
            syncLabel.SetDynamicResource(VisualElement.StyleProperty, "FontIconSolid");

            object textColor;
            // The shell's own resources are checked first, then the application's; the application
            // indexer throws if neither has the key, and the cast below fails if the value is not
            // a Color.
            if (!Resources.TryGetValue("TranslucidWhite", out textColor))
                textColor = Application.Current.Resources["TranslucidWhite"];
            syncLabel.TextColor = (Color)textColor;

            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += SyncTapped;
            syncLabel.GestureRecognizers.Add(tapGesture);

            grid.Children.Add(syncLabel);
            return grid;
        }
    }
}
