using Xamarin.Forms;

namespace LanraVel.Client.Common.Views.Common
{
    /// <summary>
    /// Title bar content of the shell pages: the page title in the header text colour.
    /// </summary>
    public class AppHeader : ContentView
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(AppHeader));

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

        public AppHeader()
        {
            var label = new Label { FontSize = 18, FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center, LineBreakMode = LineBreakMode.TailTruncation };
            label.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));
            label.SetDynamicResource(Label.TextColorProperty, "InverseTextColor");
            Content = label;
        }
    }
}
