/*
 * Wraps a Button and a caption Label whose bindings point at the control's own bindable
 * properties, so consumers set Text, Label, Command and IsSelected on the PushButton and the inner
 * views follow. Changing IsSelected swaps the button's style resource.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace LanraVel.Client.Common.Views.Controls
{
    /// <summary>
    /// A glyph button with a caption under it; a selected button is drawn with the active round
    /// button style.
    /// </summary>
    public class PushButton : ContentView
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(PushButton));
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(PushButton));
        /// <summary>
        /// The property-changed callback restyles only on a change; the default false gets its
        /// style from the constructor.
        /// </summary>
        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(PushButton), false, propertyChanged: (b, o, n) => ((PushButton)b).UpdateStyle());
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(PushButton));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(PushButton));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Label { get => (string)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
        public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        private readonly Button _button;

        public PushButton()
        {
            // Text is shown as a glyph of the font registered under the FAS alias.
            _button = new Button { FontFamily = "FAS", HorizontalOptions = LayoutOptions.Center };
            // Source is this, so these bindings ignore whatever BindingContext the PushButton
            // inherits.
            _button.SetBinding(Button.TextProperty, new Binding(nameof(Text), source: this));
            _button.SetBinding(Button.CommandProperty, new Binding(nameof(Command), source: this));
            _button.SetBinding(Button.CommandParameterProperty, new Binding(nameof(CommandParameter), source: this));

            // Fully qualified because the class's own Label property hides the Label type inside
            // it.
            var caption = new Xamarin.Forms.Label { HorizontalTextAlignment = TextAlignment.Center, FontSize = 12 };
            caption.SetBinding(Xamarin.Forms.Label.TextProperty, new Binding(nameof(Label), source: this));

            Content = new StackLayout { Spacing = 4, Children = { _button, caption } };
            // Needed because propertyChanged never fires for the initial false value.
            UpdateStyle();
        }

        private void UpdateStyle()
        {
            // SetDynamicResource replaces the earlier resource link, so only one of the two styles
            // is applied at a time.
            _button.SetDynamicResource(StyleProperty, IsSelected ? "RoundButtonActive" : "RoundButtonAwesome");
        }
    }
}
