/*
 * Builds the selected-object card in code: every binding is a path string resolved against the
 * inherited BindingContext, so the card shows nothing useful until its parent supplies the map
 * view model.
 */
using LanraVel.Client.Common.Resources;
using Xamarin.Forms;

namespace LanraVel.Client.Common.Views.Controls
{
    /// <summary>
    /// Card of the object selected on the map (bound to the map view model): its photo, number
    /// and name, with buttons to open or edit it.
    /// </summary>
    public class MapObjectPreview : ContentView
    {
        public MapObjectPreview()
        {
            var photo = new Image { WidthRequest = 60, HeightRequest = 60, Aspect = Aspect.AspectFill };
            // Paths go through SelectedObject; while it is null the path cannot resolve and the
            // photo and labels keep their default values.
            photo.SetBinding(Image.SourceProperty, "SelectedObject.DefaultPhotoMiniatureFullPath");

            var number = new Label { FontSize = 12 };
            number.SetBinding(Label.TextProperty, "SelectedObject.Number");
            // Dynamic resources, so theme colours and button styles follow resource changes made
            // while the card is shown.
            number.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");

            var name = new Label { FontSize = 16, FontAttributes = FontAttributes.Bold };
            name.SetBinding(Label.TextProperty, "SelectedObject.Name");
            name.SetDynamicResource(Label.TextColorProperty, "DarkAccentColor");

            var open = new Button { Text = ResStrings.Open_Btn };
            // The commands are looked up on the view model by name; their CanExecute decides
            // whether each button is enabled.
            open.SetBinding(Button.CommandProperty, "OpenSelectedObjectCommand");
            open.SetDynamicResource(StyleProperty, "PrimaryActionButtonStyle");

            var edit = new Button { Text = ResStrings.Edit_Btn };
            edit.SetBinding(Button.CommandProperty, "EditSelectedObjectCommand");
            edit.SetDynamicResource(StyleProperty, "SecondaryActionButtonStyle");

            Content = new StackLayout
            {
                Spacing = 5,
                Children =
                {
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { photo, new StackLayout { Children = { number, name } } } },
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { open, edit } }
                }
            };
        }
    }
}
