/*
 * Builds one shell item's row in code: a 45-unit grid whose icon glyph and title are bound to the
 * item's FlyoutIcon and Title. Icon and text colors are read once through LookUpStaticResource,
 * which checks the shell's resources before the application's.
 */
using LanraVel.Client.Common.Domain.Manager;
using LanraVel.Client.Common.Views.About;
using LanraVel.Client.Common.Views.Import;
using LanraVel.Client.Common.Views.List;
using LanraVel.Client.Common.Views.Map;
using LanraVel.Client.Common.Views.UserProfile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanraVel.Client.Common.Views.Navigation
{
    public partial class AppShell : Shell
    {
        internal object LoadDataTemplate()
        {
            Grid grid = new Grid();
            // The 15-unit first column stays empty as an indent, the icon takes the 30-unit
            // column, and the title fills the rest.
            grid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(15.0) },
                new ColumnDefinition { Width = new GridLength(30.0) },
                new ColumnDefinition { Width = GridLength.Star }
            };
            // Dynamic, so the background follows later changes to MainBackgroundColor, unlike the
            // two colors below.
            grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "MainBackgroundColor");
            grid.HeightRequest = 45.0;

            Image image = new Image();
            image.Margin = new Thickness(5.0, 10.0);
            Grid.SetColumn(image, 1);

            FontImageSource icon = new FontImageSource();
            icon.FontFamily = "FAS";
            icon.SetBinding(FontImageSource.GlyphProperty, "FlyoutIcon");
            // The cast needs the resource to hold a Color, or it throws.
            icon.Color = (Color)LookUpStaticResource("InverseTextColor");
            image.Source = icon;
            grid.Children.Add(image);

            Label label = new Label();
            Grid.SetColumn(label, 2);
            label.SetBinding(Label.TextProperty, "Title");
            label.TextColor = (Color)LookUpStaticResource("InverseTextColor");
            label.FontSize = 20.0;
            label.VerticalTextAlignment = TextAlignment.Center;
            grid.Children.Add(label);

            return grid;
        }

        private object LookUpStaticResource(string key)
        {
            object value;
            // A shell resource hides an application resource with the same key.
            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                return value;
            }

            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }

            // Throwing instead of returning null spares the Color casts from unboxing null.
            throw new XamlParseException($"StaticResource not found for key {key}");
        }
    }
}
