/*
 * Partial Shell class that loads its compiled XAML layout and supplies a code-built item template:
 * a 45-high, three-column row with an icon bound to Icon and a label bound to Title.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Navigation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The factory lambda runs once for each rendered item, so every item gets its own grid,
        /// image and label.
        /// </summary>
        private static DataTemplate CreateItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // Column 0 is a fixed 15-unit indent and stays empty; column 1 holds the icon and
                // column 2 takes the remaining width for the title.
                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = new GridLength(15) },
                        new ColumnDefinition { Width = new GridLength(30) },
                        new ColumnDefinition { Width = GridLength.Star }
                    },
                    HeightRequest = 45
                };
                // A dynamic resource tracks later changes to MainBackgroundColor, whereas the
                // title's TextColor is read once when the item is built.
                grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "MainBackgroundColor");

                // Margin leaves the icon 20 wide (30 minus 5 on each side) and 25 high (45 minus
                // 10 above and below).
                var icon = new Image
                {
                    Margin = new Thickness(5, 10)
                };
                Grid.SetColumn(icon, 1);
                icon.SetBinding(Image.SourceProperty, "Icon");
                grid.Children.Add(icon);

                var title = new Label
                {
                    TextColor = (Color)Application.Current.Resources["InverseTextColor"],
                    FontSize = 20,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(title, 2);
                title.SetBinding(Label.TextProperty, "Title");
                grid.Children.Add(title);

                return grid;
            });
        }

        private void FlyoutItem_OnAppearing(object sender, EventArgs e)
        {

        }

        private void MenuItem_OnAppearing(object sender, EventArgs e)
        {

        }

        private void ShellContent_OnAppearing(object sender, EventArgs e)
        {

        }
    }
}
