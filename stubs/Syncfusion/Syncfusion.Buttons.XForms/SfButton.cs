// Stands in for Syncfusion's SfButton: a Xamarin.Forms button view with text, an optional icon
// (shown when ShowIcon is set), a text colour, per-corner radius and a bound command.
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class SfButton : ContentView
    {
        public static readonly BindableProperty TextProperty = Create(nameof(Text), typeof(string), null);
        public static readonly BindableProperty CommandProperty = Create(nameof(Command), typeof(ICommand), null);
        public static readonly BindableProperty ImageSourceProperty = Create(nameof(ImageSource), typeof(ImageSource), null);
        public static readonly BindableProperty ShowIconProperty = Create(nameof(ShowIcon), typeof(bool), false);
        public static readonly BindableProperty TextColorProperty = Create(nameof(TextColor), typeof(Color), Color.Default);
        public static readonly BindableProperty CornerRadiusProperty = Create(nameof(CornerRadius), typeof(Thickness), default(Thickness));

        private readonly Button _button = new Button { BackgroundColor = Color.Transparent };

        public SfButton()
        {
            Content = _button;
        }

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public ImageSource ImageSource { get => (ImageSource)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }
        public bool ShowIcon { get => (bool)GetValue(ShowIconProperty); set => SetValue(ShowIconProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Thickness CornerRadius { get => (Thickness)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }

        private static BindableProperty Create(string name, System.Type type, object defaultValue) =>
            BindableProperty.Create(name, type, typeof(SfButton), defaultValue,
                propertyChanged: (bindable, oldValue, newValue) => ((SfButton)bindable).Refresh());

        private void Refresh()
        {
            _button.Text = Text;
            _button.Command = Command;
            _button.TextColor = TextColor;
            _button.ImageSource = ShowIcon ? ImageSource : null;
            // The inner button has one radius for all corners: the largest of the four is used.
            _button.CornerRadius = (int)System.Math.Max(System.Math.Max(CornerRadius.Left, CornerRadius.Top),
                System.Math.Max(CornerRadius.Right, CornerRadius.Bottom));
        }
    }
}
